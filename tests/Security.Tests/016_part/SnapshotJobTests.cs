using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using Security.Tests.AuditCore;
using VCenterStub;
using Xunit;

namespace Security.Tests.VmwareCollector
{
    /// <summary>
    /// SnapshotJob.RunSnapshot for a scope item stored in the configuration server, against the
    /// vCenter stand-in.
    /// </summary>
    [Collection("AuditCore store")]
    public class SnapshotJobTests : StoreFolderTest
    {
        const string Mo = CollectorProgramTests.Mo;
        const string Item = CollectorProgramTests.Item;

        sealed class HealthLog : IHealthDataProvider
        {
            public readonly List<LogEventInfo> Records = new List<LogEventInfo>();
            public void AppendRecord(LogEventInfo record) => Records.Add(record);
            public IDictionary<LogEventLevel, uint> GetLogEventsSummary() => new Dictionary<LogEventLevel, uint>();
        }

        VCenterServer StartVCenter(string vmName)
        {
            string file = Path.Combine(Dir, "vcenter.xml");
            File.WriteAllText(file, "<vcenter><user name='admin' password='secret'/><inventory>" +
                "<object type='HostSystem' id='host-1'><property name='name'>esx01</property><property name='summary.hardware.numCpuCores'>8</property></object>" +
                "<object type='VirtualMachine' id='vm-1'><property name='name'>" + vmName + "</property></object>" +
                "</inventory></vcenter>");
            return new VCenterServer(file);
        }

        void StorePlan(string url)
        {
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                IACNode archive = root.AddChild("Common").AddChild("AuditArchiveSettings");
                archive.SetAttribute("AuditArchivesPath", Dir);
                archive.SetAttribute("AuditArchiveRetention", 120);
                archive.SetAttribute("AuditArchiveSessionRetention", 7);
                IACNode collectorsMeta = root.AddChild("MetaInformation").AddChild("Collectors");
                collectorsMeta.SetAttribute("ActivityRecordCount", 100);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryCount", 0);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryDelayMilliseconds", 100);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryDelayMultiplier", 2);
                IACNode mo = root.AddChild("/ManagedObjects").AddChild(Mo);
                mo.SetAttribute("Name", "Virtual plan");
                mo.SetAttribute("Enabled", true);
                IACNode requestor = mo.AddChild("RequestorSettings");
                requestor.SetAttribute("Username", "admin");
                requestor.SetAttribute("Password", "secret");
                IACNode collector = mo.AddChild("AuditedSystems").AddChild(CollectorConfigStorePaths.CollectorGuid);
                collector.SetAttribute("Enabled", true);
                collector.AddChild("StateInTime").SetAttribute("Enabled", true);
                IACNode item = collector.AddChild("ScopeItems").AddChild(Item);
                // The scope item names the stand-in's address.
                item.SetAttribute("Name", url);
                item.AddChild("RequestorSettings").SetAttribute("UseDefaultAccount", true);
                item.AddChild("AuditConfiguration").SetAttribute("ConnectionTimeout", 10000);
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
        }

        TaskInfo Run(string vmName, bool isSit, HealthLog health)
        {
            using (VCenterServer vcenter = StartVCenter(vmName))
            {
                StorePlan(vcenter.Url);
                TaskInfo task;
                using (var manager = new ConfigurationManager(ConfigServerFactory.GetInstance(), Path.Combine(Dir, "shortterm")))
                    task = manager.GetConfiguration(Mo, Item, isSit);
                new SnapshotJob(task, health, CancellationToken.None).RunSnapshot(false, isSit, true, true, false, false, false, null);
                return task;
            }
        }

        static string[] Files(string folder, string pattern) => Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void ASecondSnapshotHandsTheInventoryChangeToTheArchiveAndPrunesTheHistory()
        {
            var health = new HealthLog();
            TaskInfo task = Run("web01", false, health);
            string folder = SnapshotHelper.GetDataPath(task.SavePath, task.FolderName);
            string first = Assert.Single(Files(folder, "*.crvm"));
            Assert.True(SnapshotHelper.InitialSnapshotExists(task.FolderName, task.SavePath));

            Thread.Sleep(1100); // snapshots are named by the second
            // A broken run's temp file goes before the next snapshot.
            File.WriteAllText(Path.Combine(folder, "tmp_2000-01-01-00-00-00.crvm"), "");
            Run("web02", false, health);

            // The history kept besides the latest is the test host's (unset) setting: none.
            string second = Assert.Single(Files(folder, "*.crvm"));
            Assert.NotEqual(first, second);
            Assert.Empty(Files(folder, "tmp_*"));
            string archive = File.ReadAllText(Path.Combine(Dir, "AuditArchive.log"));
            Assert.Contains("web02", archive);
            Assert.DoesNotContain(health.Records, r => r.Level == LogEventLevel.Error);
        }

        [Fact]
        public void AStateInTimeRunWritesItsSessionIdForTheNextRegularRun()
        {
            var health = new HealthLog();
            TaskInfo task = Run("web01", true, health);

            string folder = SnapshotHelper.GetDataPath(task.SitSavePath, task.FolderName);
            Assert.Single(Files(folder, "*.crvm"));
            string ids = File.ReadAllText(Path.Combine(folder, FileNames.SynchSessionSitSessionIdsFile));
            Assert.True(Guid.TryParse(ids.Trim(), out _));
        }
    }
}
