using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;
using Xunit;

namespace Security.Tests.SQLAHelper
{
    public class SettingsNodeTests
    {
        [Fact]
        public void WrappersFillMissingSettingsAndKeepStoredOnes()
        {
            using (IACNode list = ACNodeFactory.CreateNode("EventProcessors"))
            {
                list.AddChild("Dml", "Processor").SetAttribute("MergeInterval", 30);
                list.AddChild("Logons", "Processor");
                var processors = new EventProcessorList(list).ToList();

                Assert.Equal(new[] { 30, -1 }, processors.Select(p => p.MergeInterval).ToArray());
                Assert.All(processors, p => Assert.False(p.Enabled));
                Assert.All(processors, p => Assert.True(p.CollectMasterAg));
                Assert.Equal(60, processors[0].CommandExecuteTimeoutInSeconds);
                Assert.Equal("EventProcessor", list.GetChildByName("Logons").NodeType);
            }

            using (IACNode node = ACNodeFactory.CreateNode("Trace"))
            {
                node.SetAttribute("MaxFileSize", 5u);
                var trace = new EventsTraceSettings(node.CloneNode(true));
                Assert.Equal(6u, trace.MaxRolloverFiles);
                Assert.Equal(5u, trace.MaxFileSize);
                Assert.Equal("EventsTraceSettings", trace.GetNode().Name);
                Assert.Equal(10, new MetaStoreSettings(node.CloneNode(true)).ActivityRecordCount);
            }
        }
    }
}
