extern alias SCMLib;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.ConfigServer;
using Ellavan.ConfigServer.TreeTranslator;
using Security.Tests.AuditCore;
using SCMLib::SCMLib.ConfigurationManagement;
using SCMLib::SCMLib.ConfServer;
using Xunit;

namespace Security.Tests.SCMLib
{
    [Collection("AuditCore store")]
    public class ConfigurationManagerTests : StoreFolderTest
    {
        [Fact]
        public void ActivityRecordCountIsReadFromTheStoreOrDefaults()
        {
            IConfigServer server = ConfigServerFactory.GetInstance();
            var manager = new ConfigurationManager(false, server, null);
            Assert.Equal(1000, manager.ActivityRecordCount);

            using (IACNode node = ACNodeFactory.CreateNode("ActivityRecords"))
            {
                node.SetAttribute("AttributeNameActRecordCount", 250);
                server.Store(node, EnumStoreMode.esmUpdate);
            }

            Assert.Equal(250, manager.ActivityRecordCount);
        }

        [Fact]
        public void ListsThePlansWhoseCollectorEnablesAudit()
        {
            IConfigServer server = ConfigServerFactory.GetInstance();
            using (IACNode plans = ACNodeFactory.CreateNode("OldMonitoringPlans"))
            {
                plans.AddChild("mpA").AddChild("NodeNameCollector").AddChild("NodeNameEnableAudit");
                plans.AddChild("mpB").AddChild("NodeNameCollector");
                server.Store(plans, EnumStoreMode.esmUpdate);
            }

            Assert.Equal(new[] { "mpA" }, new ConfigurationManager(false, server, null).GetGuidsMoWithAS());
        }
    
        static void StoreRoot(IConfigServer server, string name, params (string Name, object Value)[] attributes)
        {
            using (IACNode node = ACNodeFactory.CreateNode(name))
            {
                foreach (var a in attributes)
                {
                    if (a.Value is bool b) node.SetAttribute(a.Name, b);
                    else if (a.Value is int i) node.SetAttribute(a.Name, i);
                    else node.SetAttribute(a.Name, (string)a.Value);
                }
                server.Store(node, EnumStoreMode.esmUpdate);
            }
        }

        [Fact]
        public void AStoredPlanRaisesMpChangedAndAuditSystemAdded()
        {
            IConfigServer server = ConfigServerFactory.GetInstance();
            StoreRoot(server, "OldMonitoringPlans");
            StoreRoot(server, "MetaInfo");
            StoreRoot(server, "LtsCredentials");
            StoreRoot(server, "CommonReportingSettings", ("AttributeNameEnabled", false), ("AttributeNameReportingDatabasePassword", ""),
                ("AttributeNameReportingDatabaseserver", ""), ("AttributeNameReportingDatabaseUser", ""),
                ("AttributeNameReportingWindowsAuthentication", true), ("AttributeNameReportingDatabaseName", ""));
            StoreRoot(server, "LtsArchiveSettings", (@"\AttributeNameLTS", "lts"), ("AttributeNameRetentionPeriodForAuditData", 120),
                ("AttributeNameRetentionPeriodForSessions", 30), ("AttributeNameLtsUseCustomAccount", true));
            var changed = new List<string>();
            var added = new List<string>();

            using (var manager = new ConfigurationManager(true, server, ConfigSubscriptionsMgrFactory.GetInstance()))
            {
                manager.MpChanged += changed.Add;
                manager.AuditSystemAdded += added.Add;

                using (IACNode mp = ACNodeFactory.CreateNode("mpA", "NodeTypeMp"))
                {
                    mp.Path = "OldMonitoringPlans/mpA";
                    mp.SetAttribute("MONameAttribute", "Plan A");
                    mp.SetAttribute("Enabled", true);
                    mp.AddChild("MOAccountSettings").SetAttribute("MOAccountName", "CORP\\auditor");
                    mp.AddChild("ReportingSettings");
                    mp.AddChild("AccountInfo");
                    IACNode plan = mp.AddChild("NodeNameAuditPlan");
                    plan.SetAttribute("Enabled", true);
                    plan.AddChild("CollectorSettings").AddChild("Configuration");
                    plan.AddChild("ScopeItems");
                    server.Store(mp, EnumStoreMode.esmUpdate);
                }

                Assert.Equal(new[] { "mpA" }, changed);
                Assert.Equal(new[] { "mpA" }, added);
            }
        }

        [Fact]
        public void AStoredValueThatDoesNotTranslateNamesItsPath()
        {
            IConfigServer server = ConfigServerFactory.GetInstance();
            using (IACNode settings = ACNodeFactory.CreateNode("Settings"))
            {
                settings.AddChild("EllavanReportingConfig").AddChild(CollectorConfigLoader.CollectorGuid.ToString("D"))
                    .AddChild("DefaultAgentHealthLogStorage").SetAttribute("WriterStorageBlockAr", "large");
                server.Store(settings, EnumStoreMode.esmUpdate);
            }

            // Each level wraps the error again; the innermost names the member's full path.
            var ex = Assert.Throws<TreeNodeTranslateException>(() => CollectorConfigLoader.ReadWsaGlobalConfigFromCs());
            Assert.Equal("DefaultAgentHealthLogStorage", ex.TargetPath);
            var inner = Assert.IsType<TreeNodeTranslateException>(ex.InnerException);
            Assert.Equal(@"DefaultAgentHealthLogStorage\WriterStorageBlockAr", inner.TargetPath);
        }
    }
}
