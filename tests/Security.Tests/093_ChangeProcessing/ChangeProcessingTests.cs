using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.Common.Logging;
using PrivaLio.DataBase;
using PrivaLio.DataBase.CRVM;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.VmaChangeProcessing
{
    /// <summary>
    /// A collector's session changes go through the consumer 093 builds into the audit archive
    /// stand-in and the mail buffer, as the snapshot collector hands them over.
    /// </summary>
    [Collection("AuditCore store")]
    public class ChangeProcessingTests : StoreFolderTest
    {
        const string Mo = "5c0e5b0e-7a37-4c1c-9a43-1d7c2a9b6f10";
        const string Item = "item-1";

        sealed class HealthLog : IHealthDataProvider
        {
            public readonly List<LogEventInfo> Records = new List<LogEventInfo>();
            public void AppendRecord(LogEventInfo record) => Records.Add(record);
            public IDictionary<LogEventLevel, uint> GetLogEventsSummary() => new Dictionary<LogEventLevel, uint>();
        }

        readonly HealthLog health = new HealthLog();

        TaskInfo StoreTask()
        {
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                IACNode archive = root.AddChild("Common").AddChild("AuditArchiveSettings");
                archive.SetAttribute("AuditArchivesPath", Dir);
                archive.SetAttribute("AuditArchiveRetention", 120);
                archive.SetAttribute("AuditArchiveSessionRetention", 7);
                IACNode collectorsMeta = root.AddChild("MetaInformation").AddChild("Collectors");
                // Two records a bulk write.
                collectorsMeta.SetAttribute("ActivityRecordCount", 2);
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
                mo.AddChild("Emails");
                IACNode collector = mo.AddChild("AuditedSystems").AddChild(CollectorConfigStorePaths.CollectorGuid);
                collector.SetAttribute("Enabled", true);
                collector.AddChild("StateInTime").SetAttribute("Enabled", false);
                IACNode item = collector.AddChild("ScopeItems").AddChild(Item);
                item.SetAttribute("Name", "srv1.example.local");
                item.AddChild("RequestorSettings").SetAttribute("UseDefaultAccount", true);
                item.AddChild("AuditConfiguration").SetAttribute("ConnectionTimeout", 45);
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
            using (var manager = new ConfigurationManager(ConfigServerFactory.GetInstance(), Dir))
                return manager.GetConfiguration(Mo, Item, false);
        }

        static CRVMChanges GroupMembershipChange(string who)
        {
            var change = new CRVMChangeElem
            {
                ctChangeType = ChangeType.GroupMembershipChanged,
                strObjectType = "UNKNOWN",
                strObjectPath = @"DOM\Admins",
                hWhoChanged = new Hashtable { { who, new DateTime(2026, 3, 1, 10, 5, 0, DateTimeKind.Utc) } },
                arrDetails = new ArrayList { new CRVMChangeDetails { strPropName = "Member", strNewVal = @"DOM\bob", bMulti = true } }
            };
            var changes = new CRVMChanges();
            changes.changes.Add(change);
            return changes;
        }

        string[] Archive => File.ReadAllLines(Path.Combine(Dir, "AuditArchive.log"));

        [Fact]
        public void SessionChangesReachTheArchiveAndTheMailBuffer()
        {
            TaskInfo task = StoreTask();
            int stored = 0;
            var session = new CrvmSession { DateTimeGenerated = new DateTime(2026, 3, 1, 11, 0, 0, DateTimeKind.Utc) };

            CrvmChangesConsumerFactory.GetConsumer(task, session, CancellationToken.None, health, () => stored++)
                .AddChanges(GroupMembershipChange(@"DOM\alice"));

            string record = Archive.Single();
            // A group change on a path with a domain is told where by the server's first label.
            Assert.Contains("srv1.Admins", record);
            Assert.Contains(@"DOM\alice", record);
            Assert.Contains(ADObjectTypes.SecurityGroup, record);
            Assert.Equal(1, stored);
            Assert.Empty(health.Records);
            // The snapshot's buffer folder goes once it is stored.
            Assert.Empty(Directory.GetDirectories(Path.Combine(task.SavePath, task.FolderName)));

            using (IAcNodeChangesProvider mail = AcNodeChangesProviderFactory.GetEmailProvider(task.SavePath, new[] { task.FolderName }, CancellationToken.None))
            {
                IACNode change = mail.GetChanges().Single();
                // The attribute's name is a hidden string; it runs as its id.
                Assert.Equal("srv1.Admins", change.GetAttributeString(Ellavan.Common.AuditCore.AuditArchive.Names.ActivityRecord.Where, null));
            }
            // Disposing the provider deletes the mail buffers it read.
            using (IAcNodeChangesProvider mail = AcNodeChangesProviderFactory.GetEmailProvider(task.SavePath, new[] { task.FolderName }, CancellationToken.None))
                Assert.Empty(mail.GetChanges());
        }

        [Fact]
        public void BuffersLeftByABrokenRunAreReplayedNewestFirst()
        {
            TaskInfo task = StoreTask();
            string bufferPath = Path.Combine(task.SavePath, task.FolderName);
            var processor = new ChangeProcessor(bufferPath, CollectorConfigStorePaths.AcNodesBufferName, task.FolderName,
                task.AuditArchiveConfiguration, new BufferErrorHandler(), health, CancellationToken.None);
            // A run that buffered its changes and stopped before storing them.
            foreach (int hour in new[] { 8, 9 })
            {
                var left = new ActivityRecordBuilder(task.ServerName, task.ItemValue, DateTime.UtcNow, Guid.Parse(Mo), Guid.Parse(CollectorConfigStorePaths.CollectorGuid), "Virtual plan");
                var builder = new Ellavan.Common.AuditCore.AuditArchive.ActivityRecordNodeBuilder(new Ellavan.Common.AuditCore.AuditArchive.NodeFactory());
                builder.ActivityRecord = left.Build((CRVMChangeElem)GroupMembershipChange("DOM\\user" + hour).changes[0]).Single();
                builder.NodeTime = builder.ActivityRecord.Time;
                processor.StoreToBuffer(new[] { builder.Create() }, new DateTime(2026, 3, 1, hour, 0, 0, DateTimeKind.Utc), task.ServerName);
            }
            Assert.Equal(2, processor.GetUnprocessedBuffers().Count());

            var session = new CrvmSession { DateTimeGenerated = new DateTime(2026, 3, 1, 11, 0, 0, DateTimeKind.Utc) };
            CrvmChangesConsumerFactory.GetConsumer(task, session, CancellationToken.None, health, null)
                .AddChanges(GroupMembershipChange(@"DOM\alice"));

            string[] archive = Archive;
            Assert.Equal(3, archive.Length);
            Assert.Contains(@"DOM\alice", archive[0]);
            Assert.Contains(@"DOM\user9", archive[1]);
            Assert.Contains(@"DOM\user8", archive[2]);
            Assert.Empty(processor.GetUnprocessedBuffers());
        }
    }
}
