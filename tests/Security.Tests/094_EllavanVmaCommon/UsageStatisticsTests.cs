using System;
using System.IO;
using System.Text;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Common.UsageStatistics;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.VmaCommon
{
    /// <summary>
    /// The upload reaches the AuditCore service stand-in, which keeps each request in the store folder.
    /// </summary>
    [Collection("AuditCore store")]
    public class UsageStatisticsTests : StoreFolderTest
    {
        static UsageStatisticsRecord[] TwoRecords() => new[]
        {
            new UsageStatisticsRecord(UsageStatisticsSender.TableNameDataCollectorCounters, r => r.Counters["Hosts"] = 3),
            new UsageStatisticsRecord(UsageStatisticsSender.TableNameDataCollectionTime, r => r.AdditionalColumns["TimeDetails"] = "90"),
        };

        [Fact]
        public void SendUploadsBothRecordsAndHandsOnTheReply()
        {
            IACNode reply = null;
            Exception error = null;
            UsageStatisticsSender.AfterUpload after = node => reply = node;
            UsageStatisticsSender.OnSendException failed = (node, e) => error = e;
            UsageStatisticsSender.AfterUploadEvent += after;
            UsageStatisticsSender.OnSendExceptionEvent += failed;
            try
            {
                UsageStatisticsSender.Send(TwoRecords(), "system-1");
            }
            finally
            {
                UsageStatisticsSender.AfterUploadEvent -= after;
                UsageStatisticsSender.OnSendExceptionEvent -= failed;
            }

            Assert.Null(error);
            Assert.NotNull(reply);
            Assert.Equal(0u, reply.ChildCount);
            string[] kept = File.ReadAllLines(Path.Combine(Dir, "UsageStatistics.log"));
            IACNode request = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.nsfXml)
                .DeserializeNode(Encoding.UTF8.GetBytes(Assert.Single(kept)), NodeDeSerializationOpts.None);
            Assert.Equal("UsageStatistics", request.Name);
            Assert.Equal(2u, request.ChildCount);
            Assert.Equal(UsageStatisticsSender.TableNameDataCollectorCounters, request.Children[0u].GetAttributeString("Name"));
            Assert.Equal(UsageStatisticsSender.TableNameDataCollectionTime, request.Children[1u].GetAttributeString("Name"));
            // AuditSystemId, then Counters with Hosts
            Assert.Equal(3, request.Children[0u].Children[1u].Children[0u].GetAttributeInt32("Value"));
        }

        [Fact]
        public void RefusedRequestsAndHandlersFail()
        {
            // a store folder that can't be made: the handler can't keep the request
            string file = Path.Combine(Dir, "file");
            File.WriteAllText(file, "");
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DIR", Path.Combine(file, "store"));
            Exception error = null;
            UsageStatisticsSender.OnSendException failed = (node, e) => error = e;
            UsageStatisticsSender.OnSendExceptionEvent += failed;
            try
            {
                UsageStatisticsSender.Send(TwoRecords());
            }
            finally
            {
                UsageStatisticsSender.OnSendExceptionEvent -= failed;
            }
            Assert.Equal(Hrx.E_FAIL, Assert.IsType<Hrx>(error).ErrorCode);

            // the AD lookup handler is not served here
            Assert.Equal(unchecked((int)0x80040154), Assert.Throws<Hrx>(() => ADAServiceConnector.GetMembers("example.local", "Admins")).ErrorCode);
        }
    }
}
