using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellavan.Setup.CustomActions;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Security.Tests.SetupCustomActionsTests
{
    // Merging runs FileBackupper, whose dated folder is process-wide: alone, after the parallel tests.
    [CollectionDefinition(nameof(SettingsBackupTests), DisableParallelization = true)]
    public class SettingsBackupCollection { }

    [Collection(nameof(SettingsBackupTests))]
    public class SettingsBackupTests : IDisposable
    {
        private static readonly string[] Components = { "AuditCore", "ADA", "AzureAD", "DataCollectionCore", "ELM", "FileStorageAuditor", "FSA",
            "IUT", "PELVEVO", "NLA", "NOMBA", "O365Exchange", "O365SharePoint", "Oracle", "PEN", "SPA", "SQLA", "UAVR", "VMA", "WSA",
            "DDC_Addon", "NetworkDeviceAuditor", "MSTeamsAuditor" };

        private readonly string dir = Path.Combine(Path.GetTempPath(), "ca-" + Guid.NewGuid().ToString("N"));
        private string InstallDir => Path.Combine(dir, "Install");
        private string BackupsDir => Path.Combine(dir, "Backups");
        private string Component => Path.Combine(InstallDir, "Azure AD");

        public SettingsBackupTests()
        {
            Directory.CreateDirectory(Component);
            Directory.CreateDirectory(Path.Combine(dir, "Common", "Reports", "Custom"));
            File.WriteAllText(Path.Combine(dir, "Common", "Reports", "Custom", "r.rdl"), "report");
            File.WriteAllText(Path.Combine(Component, "AzureAD.FileOperator.xml"),
                "<NSFO><FilesToBackup><f><![CDATA[app.config]]></f><f><![CDATA[settings.ini]]></f></FilesToBackup>" +
                "<FilesToRestore><f><![CDATA[app.config]]></f></FilesToRestore>" +
                "<FilesToMerge><f><![CDATA[settings.ini]]></f></FilesToMerge></NSFO>");
            // Each installer run loads FileBackupper afresh, with no dated folder chosen yet.
            typeof(FileBackupper.MainClass).GetField("backupByDatePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private Session NewSession()
        {
            var session = new Session();
            session.CustomActionData["InstallDir"] = InstallDir;
            session.CustomActionData["BackupsDir"] = BackupsDir;
            session.CustomActionData["CommonAppDir"] = Path.Combine(dir, "Common");
            session.CustomActionData["Version"] = "10.3";
            foreach (string component in Components)
                session.CustomActionData["FullName" + component] = component;
            session.CustomActionData["FullNameAzureAD"] = "Azure AD";
            return session;
        }

        [Fact]
        public void BacksUpTheListedFilesAndRestoresOrMergesThemBack()
        {
            File.WriteAllText(Path.Combine(Component, "app.config"), "old config");
            File.WriteAllLines(Path.Combine(Component, "settings.ini"), new[] { "a=1", "b=2" });

            Assert.Equal(ActionResult.Success, CustomActions.BackupSettigns(NewSession()));

            string timestamped = Directory.GetDirectories(Path.Combine(BackupsDir, "10.3")).Single();
            Assert.Equal("old config", File.ReadAllText(Path.Combine(timestamped, "Azure AD", "app.config")));
            Assert.Equal(new[] { "a=1", "b=2" }, File.ReadAllLines(Path.Combine(timestamped, "Azure AD", "settings.ini")));
            Assert.Equal("report", File.ReadAllText(Path.Combine(timestamped, "Reports", "Custom", "r.rdl")));

            // The upgrade lays down new files.
            File.WriteAllText(Path.Combine(Component, "app.config"), "new config");
            File.WriteAllLines(Path.Combine(Component, "settings.ini"), new[] { "a=1", "c=3" });

            Assert.Equal(ActionResult.Success, CustomActions.RestoreSettigns(NewSession()));

            Assert.Equal("old config", File.ReadAllText(Path.Combine(Component, "app.config")));
            Assert.Equal(new[] { "a=1", "c=3", "", "################## Added from backup: ###############", "b=2",
                "#####################################################" }, File.ReadAllLines(Path.Combine(Component, "settings.ini")));
        }

        [Fact]
        public void RestoreTakesTheNewestBackupAndSkipsComponentsWithout()
        {
            File.WriteAllText(Path.Combine(Component, "app.config"), "first");
            Directory.CreateDirectory(Path.Combine(BackupsDir, "10.2", "2026_01_02 9_00_00", "Azure AD"));
            File.WriteAllText(Path.Combine(BackupsDir, "10.2", "2026_01_02 9_00_00", "Azure AD", "app.config"), "older");
            Directory.CreateDirectory(Path.Combine(BackupsDir, "10.2", "2026_01_02 10_00_00", "Azure AD"));
            File.WriteAllText(Path.Combine(BackupsDir, "10.2", "2026_01_02 10_00_00", "Azure AD", "app.config"), "newest");

            Session session = NewSession();
            Assert.Equal(ActionResult.Success, CustomActions.RestoreSettigns(session));

            Assert.Equal("newest", File.ReadAllText(Path.Combine(Component, "app.config")));
            Assert.Contains(session.LogLines, l => l.Contains("Validation failed") && l.Contains(Path.Combine(InstallDir, "ELM")));
        }
    }
}
