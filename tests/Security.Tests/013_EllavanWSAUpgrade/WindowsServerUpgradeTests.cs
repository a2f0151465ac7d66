using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.WSA.Upgrade;
using Microsoft.Deployment.WindowsInstaller;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.WSAUpgrade
{
    /// <summary>
    /// The upgrade step's file names, node names and replaced lines are hidden strings: it works on the ids.
    /// </summary>
    [Collection("AuditCore store")]
    public class WindowsServerUpgradeTests : StoreFolderTest
    {
        const string ManagedObjects = "-336614325", Configuration = "-336614131", RegistryNode = "-336614122", KeyName = "-336614110";
        const string CustomizationFile = "-336613738", RegistryFile = "-336613918";

        string InstallPath => Dir;

        string WriteCustomization()
        {
            string path = Path.Combine(InstallPath, CustomizationFile);
            File.WriteAllText(path, "first\r\n-336614011\r\nkeep -336613782\r\n-336613829\r\n", Encoding.ASCII);
            return path;
        }

        [Fact]
        public void AnUpToDateVersionChangesNothingAndABadVersionThrowsBeforeAnyStep()
        {
            string path = WriteCustomization();
            byte[] before = File.ReadAllBytes(path);
            var session = new Session();

            WindowsServerUpgrade.Upgrade(session, "8.0.9050.0", InstallPath);
            Assert.Equal("Windows Server audit is up to date", session.LogLines.Last());

            Assert.Throws<ArgumentException>(() => WindowsServerUpgrade.Upgrade(new Session(), "eight", InstallPath));
            Assert.Equal(before, File.ReadAllBytes(path));
            Assert.False(File.Exists(Path.Combine(InstallPath, RegistryFile)));
        }

        [Fact]
        public void AnOlderVersionRewritesTheCustomizationFileAndConvertsTheProfilesRegistryFlags()
        {
            string path = WriteCustomization();
            IConfigServer server = ConfigServerFactory.GetInstance();
            using (IACNode mos = ACNodeFactory.CreateNode(ManagedObjects))
            {
                IACNode mo = mos.AddChild("mo1");
                mo.SetAttribute(KeyName, "srv1");
                IACNode registry = mo.AddChild("Options").AddChild("WSA Options").AddChild(Configuration).AddChild(RegistryNode);
                registry.SetAttribute("RegistryGeneral", true);
                registry.SetAttribute("RegistryDefaultValues", true);
                registry.SetAttribute("SubinheritRegistryPermissions", true);
                mos.AddChild("mo2").AddChild("Options");
                server.Store(mos, EnumStoreMode.esmUpdate);
            }
            var session = new Session();

            WindowsServerUpgrade.Upgrade(session, "7.5.100.0", InstallPath);

            // Whole lines are replaced; the file is rewritten as UTF-8 with its byte order mark.
            byte[] bytes = File.ReadAllBytes(path);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            Assert.Equal(new[] { "first", "-336613957", "keep -336613782", "-336613652" }, File.ReadAllLines(path));

            // Only the WSA profile is converted: each set flag becomes the recursive registry omit lines of its audit set
            // category (key name, separator id, escaped path) and leaves the stored node; the inherited-permissions flag
            // is no profile flag and stays.
            Assert.Equal(new[] { "[Upgrade_SetRecursiveModeForRegistryAudit] WSA Profile [WSA Options]" },
                session.LogLines.Where(l => l.Contains("WSA Profile")));
            using (IACNode stored = server.RetrieveByPath(ManagedObjects + "/mo1/Options/WSA Options/" + Configuration + "/" + RegistryNode))
            {
                Assert.Null(stored.CheckAttribute("RegistryGeneral"));
                Assert.Null(stored.CheckAttribute("RegistryDefaultValues"));
                Assert.True(stored.GetAttributeBool("SubinheritRegistryPermissions"));
            }
            Assert.Equal(new[] { "",
                @"srv1-336614089HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
                @"srv1-336614089HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\ NT\\CurrentVersion\\Winlogon" },
                File.ReadAllLines(Path.Combine(InstallPath, RegistryFile)));
            Assert.DoesNotContain(session.LogLines, l => l.Contains("FAILED"));
        }

        [Fact]
        public void WithoutTheManagedObjectsOrTheFileEachStepLogsItsFailureAndTheUpgradeGoesOn()
        {
            var session = new Session();

            WindowsServerUpgrade.Upgrade(session, "8.0.9049.0", InstallPath);

            Assert.Equal(new[]
            {
                "Updating Windows Server audit from version [8.0.9049.0]",
                "[UpgradeCustomizationFilesFromVersion2] FAILED TO UPDATE CUSTOMIZATION FILES",
                "[Upgrade_SetRecursiveModeForRegistryAudit] FAILED TO SET RECURSIVE MODE FOR REGISTRY AUDIT",
            }, session.LogLines);
        }
    }
}
