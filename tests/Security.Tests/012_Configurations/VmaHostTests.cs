using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Ellavan.Vma.Common.Logging;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.VmaHost
{
    /// <summary>
    /// The Vma host as its scheduled task starts it (mono bin/Ellavan.Vma.Host.exe hostGuid switches),
    /// sharing the configuration store with the test and logging under ALLUSERSPROFILE.
    /// </summary>
    [Collection("AuditCore store")]
    public class VmaHostTests : StoreFolderTest
    {
        const string Mo = "5c0e5b0e-7a37-4c1c-9a43-1d7c2a9b6f10";
        const string Item = "item-1";

        string LogText => string.Join("\n", Directory.GetFiles(Dir, "Ellavan.Vma.Host*.log", SearchOption.AllDirectories).Select(File.ReadAllText));

        static string Root
        {
            get
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Security.slnx")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                return root;
            }
        }

        int RunHost(params string[] args)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(Root, "bin", "Ellavan.Vma.Host.exe") + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = Dir,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["ALLUSERSPROFILE"] = Path.Combine(Dir, "data");
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DIR"] = Dir;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
            using (Process p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        /// <summary>
        /// A plan with one vCenter scope item and one enabled mail recipient, the SMTP server on
        /// loopback and a trial licence that ended yesterday.
        /// </summary>
        void StoreHost(int smtpPort, bool sitEnabled = false)
        {
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                IACNode common = root.AddChild("Common");
                IACNode archive = common.AddChild("AuditArchiveSettings");
                archive.SetAttribute("AuditArchivesPath", Dir);
                archive.SetAttribute("AuditArchiveRetention", 120);
                archive.SetAttribute("AuditArchiveSessionRetention", 7);
                IACNode smtp = common.AddChild("SmtpSettings");
                smtp.SetAttribute("SmtpServer", "127.0.0.1");
                smtp.SetAttribute("SmtpPort", smtpPort);
                smtp.SetAttribute("SmtpFromAddress", "vma@example.test");
                IACNode collectorsMeta = root.AddChild("MetaInformation").AddChild("Collectors");
                collectorsMeta.SetAttribute("ActivityRecordCount", 100);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryCount", 0);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryDelayMilliseconds", 100);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryDelayMultiplier", 2);
                IACNode mo = root.AddChild("/ManagedObjects").AddChild(Mo);
                mo.SetAttribute("Name", "Virtual plan");
                mo.SetAttribute("Enabled", true);
                IACNode requestor = mo.AddChild("RequestorSettings");
                requestor.SetAttribute("Username", @"VSPHERE\collector");
                requestor.SetAttribute("Password", "");
                mo.AddChild("SummaryNotification").SetAttribute("UseAttachments", false);
                IACNode email = mo.AddChild("Emails").AddChild("e1");
                email.SetAttribute("email", "ops@example.test");
                email.SetAttribute("Enabled", true);
                IACNode collector = mo.AddChild("AuditedSystems").AddChild(CollectorConfigStorePaths.CollectorGuid);
                collector.SetAttribute("Enabled", true);
                collector.AddChild("StateInTime").SetAttribute("Enabled", sitEnabled);
                IACNode item = collector.AddChild("ScopeItems").AddChild(Item);
                item.SetAttribute("Name", "vc01.example.test");
                item.AddChild("RequestorSettings").SetAttribute("UseDefaultAccount", true);
                item.AddChild("AuditConfiguration").SetAttribute("ConnectionTimeout", 45);
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
            using (IACNode collectors = ACNodeFactory.CreateNode("Collectors"))
            {
                collectors.AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild(Mo);
                ConfigServerFactory.GetInstance().Store(collectors, EnumStoreMode.esmUpdate);
            }
            using (IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters"))
            {
                IACNode info = licenses.AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild("LicenseInfo");
                info.SetAttribute("Type", "Trial");
                info.SetAttribute("ExpirationDate", DateTime.UtcNow.AddDays(-1).ToString("o"));
                ConfigServerFactory.GetInstance().Store(licenses, EnumStoreMode.esmUpdate);
            }
        }

        sealed class HealthLog : IHealthDataProvider
        {
            public readonly List<LogEventInfo> Records = new List<LogEventInfo>();
            public void AppendRecord(LogEventInfo record) => Records.Add(record);
            public IDictionary<LogEventLevel, uint> GetLogEventsSummary() => new Dictionary<LogEventLevel, uint>();
        }

        sealed class OneApi : IApiInfoCollection
        {
            public ApiInfo[] Infos => new[] { new ApiInfo { Version = new Version(6, 7), Directory = "Api67" } };
        }

        /// <summary>
        /// Runs the host's collection for a stored host inside an application domain with the host's
        /// own App.config. The program's start reads its API list from that file, whose element keys
        /// are hidden strings (see README), so the list is handed in here as the section would give it.
        /// </summary>
        public sealed class Runner : MarshalByRefObject
        {
            public string Collect(string storeDir, string mo)
            {
                Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DIR", storeDir);
                Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(storeDir, "data"));
                var resolver = RegistryDataPathResolver.CreateInstance();
                HostInfo host;
                using (var manager = new ConfigurationManager(ConfigServerFactory.GetInstance(), resolver.ResolveDataPath(WellKnownDataPath.ShortTerm)))
                    host = manager.GetConfiguration(mo);
                var collector = new DataCollector(mo, host, new LicenseManager(ConfigServerFactory.GetInstance()), resolver, new OneApi(),
                    new HealthLog(), null, CancellationToken.None, true, false, false, false);
                return collector.Collect(false).ToString();
            }
        }

        [Fact]
        public void AShortRunWithoutALicenceMailsItAndEndsLicenseExpired()
        {
            using (var smtp = new VmaCommon.NotificationTests.SmtpListener())
            {
                StoreHost(smtp.Port);
                AppDomain domain = AppDomain.CreateDomain("host", null, new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = Path.Combine(Root, "bin", "Ellavan.Vma.Host.exe.config")
                });
                try
                {
                    var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                    Assert.Equal(nameof(CollectResult.LicenseExpired), runner.Collect(Dir, Mo));
                }
                finally
                {
                    AppDomain.Unload(domain);
                }

                string message = smtp.Messages.Single();
                Assert.Contains("To: ops@example.test", message);
                Assert.Contains("Trial", message);
            }
        }

        [Fact]
        public void AStateInTimeRunForAHostWithoutItStopsAfterLoadingTheHost()
        {
            StoreHost(25);

            // The state-in-time switch runs as its hidden id.
            Assert.Equal(0, RunHost(Mo, "-1491613680"));

            string log = LogText;
            Assert.Contains("Ellavan.Vma.Host.SIT-" + Mo, string.Join(" ", Directory.GetFiles(Dir, "*.log", SearchOption.AllDirectories)));
            Assert.Contains("State-in-time collection is disabled. Exiting.", log);
            Assert.DoesNotContain("Error", log);
        }

        [Fact]
        public void AFirstArgumentThatIsNoGuidIsLoggedAndRejected()
        {
            Assert.Equal(0, RunHost("not-a-guid"));

            // The message around the command line is hidden text, so only the arguments read plain.
            string error = LogText.Split('\n').Single(l => l.Contains(" Error: "));
            Assert.EndsWith("not-a-guid", error);
        }

        [Fact]
        public void TheUsageStatisticsSwitchAloneSendsTheCollectorSettingsChangesOnlyWhenEnabled()
        {
            StoreHost(25);
            // The host's short-term folder under its ALLUSERSPROFILE (the default resolver keeps the first
            // base path this process resolved, so it is not asked here).
            string dataPath = CollectorConfigStorePaths.GetCollectorOwnPath(Path.Combine(Dir, "data", "Ellavan Auditor", "Data360Dsp", "ShortTerm"));
            // The collector's settings as last sent: without the history setting that bin's copy has.
            Directory.CreateDirectory(dataPath);
            File.WriteAllLines(Path.Combine(dataPath, "VMwareDataCollector.exe.config.bkp"),
                File.ReadAllLines(Path.Combine(Root, "bin", "VMwareDataCollector.exe.config")).Where(l => !l.Contains("AmountOfHistoryFilesToStore")));
            string sent = Path.Combine(Dir, "UsageStatistics.log");

            Assert.Equal(0, RunHost("-1491613626"));
            Assert.False(File.Exists(sent));

            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                root.AddChild("UsageStatistics").SetAttribute("Enabled", true);
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
            Assert.Equal(0, RunHost("-1491613626"));

            string request = Assert.Single(File.ReadAllLines(sent));
            Assert.Contains("ResourceFileChange", request);
            Assert.Contains("VMwareDataCollector.exe.config", request);
            Assert.DoesNotContain("AmountOfHistoryFilesToStore", request);
        }

        [Fact]
        public void StaleStateOfAContainerNoLongerInTheHostIsFoundAndRemoved()
        {
            string containers = Path.Combine(Dir, "containers");
            string state = Path.Combine(Dir, "objectsProvenance", "c-old", "VmaHost");
            Directory.CreateDirectory(Path.Combine(containers, "c-old"));
            Directory.CreateDirectory(Path.Combine(containers, "c-kept"));
            Directory.CreateDirectory(state);
            File.WriteAllText(Path.Combine(state, "a.xml"), "<objectProvenance><objectName>other-host</objectName></objectProvenance>");
            File.WriteAllText(Path.Combine(state, "b.xml"), "<objectProvenance><objectName>vc01</objectName></objectProvenance>");
            var keys = new[] { new HostItemKey { ContainerId = "c-kept" } };
            var health = new HealthLog();

            Assert.False(Maintenance.StaleStateCleaner.TryCheckAndRemoveStale("c-kept", "vc01", keys, Dir, containers, health));
            Assert.True(Maintenance.StaleStateCleaner.TryCheckAndRemoveStale("c-old", "vc01", keys, Dir, containers, health));
            Maintenance.StaleStateCleaner.DeleteStateSafely("c-old", Dir);
            Assert.False(Directory.Exists(state));

            // State files that can all not be read are reported to the health log.
            Directory.CreateDirectory(state);
            File.WriteAllText(Path.Combine(state, "broken.xml"), "<objectProvenance>");
            Assert.False(Maintenance.StaleStateCleaner.TryCheckAndRemoveStale("c-old", "vc01", keys, Dir, containers, health));
            Assert.Equal(LogEventLevel.Error, health.Records.Single().Level);
        }
    }
}
