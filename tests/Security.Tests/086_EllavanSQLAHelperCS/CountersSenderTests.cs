using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Counters;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SQLAHelper
{
    [Collection("AuditCore store")]
    public class CountersSenderTests : StoreFolderTest
    {
        [Fact]
        public void SendsCountersToTheAuditCoreServer()
        {
            var stats = new CounterStats { ProductId = "SQLA", MonitoringPlan = "Plan 1", ScopeItem = "SQL01" };
            stats.Counters.DatabaseCount = 4;
            stats.Counters.DatabaseTotalSize = 512;
            stats.SystemInformation.Version = "10.5";

            new CountersSender().Send(stats);
            stats.ScopeItem = "SQL02";
            new CountersSender().Send(stats);

            using (IACNode frame = ConfigServerFactory.GetInstance().RetrieveByPath("UsageStatistics/UsageActivityFrame"))
            {
                Assert.Equal(2u, frame.ChildCount);
                IACNode record = frame.ChildrenDict.Values.Single(r => r.GetAttributeString("ScopeItem") == "SQL01");
                Assert.Equal("DataCollectorCounters", record.NodeType);
                Assert.Equal("Plan 1", record.GetAttributeString("MonitoringPlan"));
                IACNode counters = record.GetChildByName("Counters");
                Assert.Equal(4, counters.GetAttributeInt32("DatabaseCount"));
                Assert.Equal(512, counters.GetAttributeInt32("DatabaseTotalSize_mb"));
                Assert.Equal("10.5", record.GetChildByName("SystemInformation").GetAttributeString("Version"));
                Assert.Null(record.GetChildByName("SystemInformation").CheckAttribute("Edition"));
            }
        }
    }
}
