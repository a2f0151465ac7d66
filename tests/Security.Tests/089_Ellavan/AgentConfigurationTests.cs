using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Configuration;
using Ellavan.UAVR.Common;
using Ellavan.UAVR.Configuration;
using Xunit;

namespace Security.Tests.UavrConfiguration
{
    public class AgentConfigurationTests
    {
        [Fact]
        public void HolderRaisesChangedOnlyWhenTheHashChanges()
        {
            var server = new ServerConfiguration();
            var holder = new ConfigurationHolder<AgentConfiguration>(TraceService.CommonLogger);
            var seen = new List<AgentConfiguration>();
            holder.Changed += seen.Add;

            holder.Configuration = server.GetAgentConfiguration();
            holder.Configuration = server.GetAgentConfiguration();
            server.sessionReportInterval = 30000;
            holder.Configuration = server.GetAgentConfiguration();

            Assert.Equal(2, seen.Count);
            Assert.Equal(30000, holder.Configuration.ConnectPeriod);
            Assert.Equal(seen[1].Hash, holder.Hash);
        }

        [Fact]
        public void AgentXmlAndHashSurviveARoundTrip()
        {
            AgentConfiguration agent = new ServerConfiguration().GetAgentConfiguration();
            string xml = agent.ToString();

            var copy = (AgentConfiguration)new XmlSerializer(typeof(AgentConfiguration)).Deserialize(new StringReader(xml));

            Assert.Contains("<connectPeriod>60000</connectPeriod>", xml);
            Assert.Equal(xml, copy.ToString());
            Assert.Equal(agent.Hash, copy.Hash);
        }

        [Fact]
        public void DisabledRecordingGivesAnEmptyIncludeFilter()
        {
            var server = new ServerConfiguration();
            server.userCfg.useIncludeFilter = true;
            server.userCfg.includeFilter.Add(new UserFilterEntry { sid = "S-1-5-21-1-2-3-1001" });

            UserFilterConfiguration enabled = server.GetAgentConfiguration().UserFilterConfiguration;
            server.configurationEnabled = false;
            UserFilterConfiguration disabled = server.GetAgentConfiguration().UserFilterConfiguration;

            Assert.Equal(new[] { "S-1-5-21-1-2-3-1001" }, enabled.includeSids);
            Assert.False(disabled.includeAll);
            Assert.Empty(disabled.includeSids);
        }
    }
}
