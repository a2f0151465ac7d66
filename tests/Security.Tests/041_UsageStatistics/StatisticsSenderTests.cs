using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Security.Tests.AleInfrastructure;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.AleUsageStatistics
{
    // The sender at the program's start, over the week of UsageStatisticsTests, hands its requests to
    // the AuditCore service stand-in, which keeps each in the store folder.
    [Collection("AuditCore store")]
    public class StatisticsSenderTests : StoreFolderTest
    {
        [Fact]
        public void EachWholeWeekWithInvestigationsIsSentThenTheCountersAndTheSendDateMovesOn()
        {
            var context = new ListStatisticsContext();
            UsageStatisticsTests.StoreWeek(context);
            var environment = new TestEnvironment();
            var record = new StatisticsSettingsStore(context, environment);
            record.SetCreatedAt(UsageStatisticsTests.Week);
            var service = new UsageStatisticsService(context, environment);

            using (new UsageStatisticsService2(service, record, new StatisticsNodeBuilder(), new TestSettings { UsageStatistics = true }, environment))
            {
            }

            var requests = File.ReadAllLines(Path.Combine(Dir, "UsageStatistics.log"))
                .Select(line => ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfXml).DeserializeNode(Encoding.UTF8.GetBytes(line), NodeDeSerializationOpts.None))
                .ToArray();
            Assert.Equal(new[] { "Investigations", "Computers" }, requests.Select(r => r.Children[0u].Name));
            Assert.Equal(3, requests[0].Children[0u].GetAttributeInt32("Investigations"));
            // The week from 7 December has not ended on the 13th: it waits.
            Assert.Equal(UsageStatisticsTests.Week.AddDays(7), record.GetCreatedAt());
        }
    }
}
