extern alias SCMLib;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal.ConfigServer;
using Security.Tests.AuditCore;
using SCMLib::SCMLib.ConfigurationManagement;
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
    }
}
