using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.VmaCommon
{
    [Collection("AuditCore store")]
    public class ConfigurationTests : StoreFolderTest
    {
        const string Mo = "mo-1";
        const string Item = "item-1";
        readonly IConfigServer server = ConfigServerFactory.GetInstance();

        /// <summary>
        /// A managed object with one vCenter scope item, as the configurator stores it.
        /// </summary>
        void StoreMonitoringPlan()
        {
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                IACNode common = root.AddChild("Common");
                IACNode archive = common.AddChild("AuditArchiveSettings");
                archive.SetAttribute("AuditArchivesPath", @"D:\LongTerm");
                archive.SetAttribute("AuditArchiveRetention", 120);
                archive.SetAttribute("AuditArchiveSessionRetention", 7);
                IACNode collectorsMeta = root.AddChild("MetaInformation").AddChild("Collectors");
                collectorsMeta.SetAttribute("ActivityRecordCount", 500);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryCount", 3);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryDelayMilliseconds", 100);
                collectorsMeta.SetAttribute("AuditArchiveCopyRetryDelayMultiplier", 2);

                // The collector asks its configuration node for the child "/ManagedObjects".
                IACNode mo = root.AddChild("/ManagedObjects").AddChild(Mo);
                mo.SetAttribute("Name", "Virtual plan");
                mo.SetAttribute("Enabled", true);
                IACNode requestor = mo.AddChild("RequestorSettings");
                requestor.SetAttribute("Username", @"VSPHERE\collector");
                requestor.SetAttribute("Password", "");
                mo.AddChild("SummaryNotification").SetAttribute("UseAttachments", true);
                IACNode email = mo.AddChild("Emails").AddChild("e1");
                email.SetAttribute("email", "ops@example.test");
                email.SetAttribute("Enabled", true);

                IACNode collector = mo.AddChild("AuditedSystems").AddChild(CollectorConfigStorePaths.CollectorGuid);
                collector.SetAttribute("Enabled", true);
                collector.AddChild("StateInTime").SetAttribute("Enabled", true);
                IACNode item = collector.AddChild("ScopeItems").AddChild(Item);
                item.SetAttribute("Name", "vc01.example.test");
                item.AddChild("RequestorSettings").SetAttribute("UseDefaultAccount", true);
                item.AddChild("AuditConfiguration").SetAttribute("ConnectionTimeout", 45);
                server.Store(root, EnumStoreMode.esmUpdate);
            }
        }

        [Fact]
        public void ReadsHostAndTaskSettingsFromTheConfigurationServer()
        {
            StoreMonitoringPlan();

            using (var manager = new ConfigurationManager(server, Dir))
            {
                HostInfo host = manager.GetConfiguration(Mo);
                Assert.Equal("Virtual plan", host.ManagedObjectName);
                Assert.Equal(new Dictionary<string, string> { { Item, "vc01.example.test" } }, host.ScopeItemsNames);
                Assert.True(host.StateInTimeConfiguration.Enabled);
                Assert.True(host.NotificationConfiguration.SendChangesInAttachment);
                Assert.Equal(new Dictionary<string, bool> { { "ops@example.test", true } }, host.NotificationConfiguration.EmailRecipients);
                Assert.Equal((@"D:\LongTerm", 120), (host.RepositoryConfiguration.LongTermStoreDataPath, host.RepositoryConfiguration.LongTermArchivingPeriod));
            }
            using (var manager = new ConfigurationManager(server, Dir))
            {
                TaskInfo task = manager.GetConfiguration(Mo, Item, false);
                Assert.Equal("vc01.example.test", task.ServerName);
                // The item takes the plan's default account.
                Assert.Equal(@"VSPHERE\collector", task.UserName);
                Assert.Equal(45, task.ConnectionTimeout);
                Assert.True(task.IsTaskScheduled);
                Assert.Equal(500, task.AuditArchiveConfiguration.BulkNodeCount);
            }
        }

        [Fact]
        public void StatusUpdaterWritesTheStatusAndReadsItBack()
        {
            using (IACNode collectors = ACNodeFactory.CreateNode("Collectors"))
            {
                collectors.AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild(Mo);
                server.Store(collectors, EnumStoreMode.esmUpdate);
            }

            var first = new StatusUpdater(Mo, CancellationToken.None, "Status");
            Assert.Null(first.InitialStatus);
            // An error marks the run and the item Error; anything else, warnings included, is Completed.
            first.Stop(CollectResult.Error, new Dictionary<string, CollectResult> { { Item, CollectResult.Error }, { "item-2", CollectResult.Warning } });

            var next = new StatusUpdater(Mo, CancellationToken.None, "Status");
            Assert.Equal(StatusUpdater.Error, next.InitialStatus);
            Assert.Equal(new Dictionary<string, string> { { Item, StatusUpdater.Error }, { "item-2", StatusUpdater.Completed } }, next.InitialItemsStatus);
            Assert.NotNull(next.InitialStatusDateTime);
        }
    }
}
