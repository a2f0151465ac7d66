using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;
using Security.Tests.AuditCore;
using Security.Tests.VmwareCollector;
using Xunit;

namespace Security.Tests.SitSync
{
    /// <summary>
    /// The state-in-time programs from their start, on a store whose VMware licence ended yesterday.
    /// </summary>
    public abstract class SitProgramTest : StoreFolderTest
    {
        protected void StoreExpiredLicence()
        {
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licenses.AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild("LicenseInfo");
                info.SetAttribute("Type", "Trial");
                info.SetAttribute("ExpirationDate", DateTime.UtcNow.AddDays(-1).ToString("o"));
                ConfigServerFactory.GetInstance().Store(licenses, EnumStoreMode.esmUpdate);
            }
        }

        protected string LogText => string.Join("\n", Directory.GetFiles(Path.Combine(Dir, "data"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));

        protected TimeSpan Run(string program, params string[] args)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(CollectorProgramTests.Root, "bin", program) + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = Dir,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ALLUSERSPROFILE"] = Path.Combine(Dir, "data");
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DIR"] = Dir;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
            var watch = Stopwatch.StartNew();
            using (Process p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            return watch.Elapsed;
        }
    }

    [Collection("AuditCore store")]
    public class SitSyncProgramTests : SitProgramTest
    {
        [Fact]
        public void WithoutALicenceTheSyncStopsAfterItsPause()
        {
            StoreExpiredLicence();

            Assert.True(Run("Vma.Sit.Sync.exe") >= TimeSpan.FromSeconds(15));
            string log = LogText;
            Assert.Contains("the license is unavailable or expired", log);
            Assert.DoesNotContain("Error", log);
        }
    }
}
