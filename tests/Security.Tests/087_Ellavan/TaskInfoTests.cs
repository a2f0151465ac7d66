using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SQLALibrary
{
    [Collection("AuditCore store")]
    public class TaskInfoTests : StoreFolderTest
    {
        const string MoId = "mo1";

        static void Store(IACNode root)
        {
            using (root)
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
        }

        static IACNode Path(IACNode parent, params string[] names)
        {
            foreach (var name in names)
                parent = parent.CheckChildByName(name) ?? parent.AddChild(name);
            return parent;
        }

        void StoreManagedObject()
        {
            IACNode mos = ACNodeFactory.CreateNode("monitoringobjects");
            IACNode mo = mos.AddChild(MoId);
            mo.SetAttribute("Name", "Finance SQL");
            mo.AddChild("scope").AddChild("item1", "sqlserver").SetAttribute("Name", "SQL01");
            mo.AddChild("streams").SetAttribute("UserName", @"CORP\collector");
            IACNode dml = mo.AddChild("DMLConfig");
            dml.SetAttribute("Enabled", true);
            IACNode rule = Path(dml, "Rules").AddChild("r1");
            rule.SetAttribute("Type", (int)DMLRuleType.Include);
            rule.SetAttribute("DatabaseName", "Sales");
            IACNode reads = mo.AddChild("ReadsConfig");
            reads.SetAttribute("Enabled", true);
            IACNode readRule = Path(reads, "Rules", "IncludeList").AddChild("r1");
            readRule.SetAttribute("Database", "Sales");
            readRule.SetAttribute("Table", "Orders");
            // DataClassificationConfig takes only a node of its own (hidden) name.
            Path(mo, "-49761021").SetAttribute("Enabled", true);
            IACNode address = Path(mo, "Notifications", "Emails").AddChild("a1", "MailAddress");
            address.SetAttribute("Address", "dba@corp.example");
            address.SetAttribute("Enabled", true);
            Path(mo, "Notifications", "CollectionComparisionNotification").SetAttribute("AttachDetailsAsCSV", true);
            Path(mo, "ConnectionConfiguration").SetAttribute("DeadlockRetryCount", 7);
            Store(mos);

            IACNode analyzer = ACNodeFactory.CreateNode("SQLAnalyzer");
            IACNode counters = Path(analyzer, "SQLAnalyzer", "Counters");
            counters.SetAttribute("CollectCounters", true);
            counters.SetAttribute("CollectInterval", 15);
            Path(analyzer, "SQLAnalyzer", "MetaStore");
            Store(analyzer);

            IACNode services = ACNodeFactory.CreateNode("Services");
            Path(services, "DataClassification").SetAttribute("Enabled", true);
            Store(services);
        }

        [Fact]
        public void ReadsTheManagedObjectsSettingsFromTheConfigurationServer()
        {
            StoreManagedObject();

            using (var taskInfo = new TaskInfo(MoId))
            {
                Assert.Equal("Finance SQL", taskInfo.ManagmentObjectName);
                Assert.Equal("SQL01", Assert.Single(taskInfo.ScopeProvider.GetServerItems()).Name);
                Assert.True(taskInfo.DmlConfig.Enabled);
                Assert.Equal("Sales", Assert.Single(taskInfo.DmlConfig.Rules).DatabaseName);
                Assert.True(taskInfo.ReadsConfig.Enabled);
                ReadsRule read = Assert.Single(taskInfo.ReadsConfig.RuleList.IncludeList);
                Assert.Equal("Orders", read.Table);
                Assert.True(taskInfo.CountersConfiguration.CollectCounters);
                Assert.Equal(15, taskInfo.CountersConfiguration.CollectInterval);
                Assert.True(taskInfo.DataClassificationConfig.Enabled);

                taskInfo.ReadConfig();
                Assert.True(taskInfo.HasRecipients);
                Assert.Equal("dba@corp.example", taskInfo.LstAdminAddrs.Single().Address);
                Assert.True(taskInfo.SummaryNotificationConfig.AttachDetailsAsCSV);
                Assert.Equal(7, taskInfo.ConnectionConfiguration.DeadlockRetryCount);
                Assert.Equal(@"CORP\collector", taskInfo.AccountInfo.UserName);
            }
        }
    }
}
