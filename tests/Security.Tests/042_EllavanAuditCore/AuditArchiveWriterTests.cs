using System;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests.AuditCore
{
    [Collection("AuditCore store")]
    public class AuditArchiveWriterTests : StoreFolderTest
    {
        readonly IAuditArchiveAdvancedWriter writer = AuditArchiveWriterFactory.GetInstance();

        static IACNode Record(string name, string who)
        {
            IACNode record = ACNodeFactory.CreateNode(name, "ActivityRecord");
            record.SetAttribute("Who", who);
            return record;
        }

        string[] ArchiveLines => File.ReadAllLines(Path.Combine(Dir, "AuditArchive.log"));

        [Fact]
        public void WritesOneRecordAndReturnsItsId()
        {
            using (IACNode record = Record("R", "alice"))
            {
                string rid = writer.PutOneRecord(record);

                Assert.True(Guid.TryParse(rid, out _));
                Assert.Contains(rid, ArchiveLines.Single());
                Assert.Contains("alice", ArchiveLines.Single());
            }
        }

        [Fact]
        public void WritesRecordsInBulkWithPerRecordResults()
        {
            using (IACNode bulk = writer.MakeRecordsBulkContainer())
            {
                bulk.AddChild(Record("First", "bob"));
                bulk.AddChild("Empty");
                bulk.AddChild(Record("Third", "carol"));

                using (IAuditArchiveWriterResults results = writer.PutRecordsBulkWithResult(bulk))
                {
                    Assert.Equal(new[] { true, false, true }, results.All.Select(r => r.Accepted).ToArray());
                    Assert.Equal(Hrx.E_INVALIDARG, Assert.Throws<Hrx>(() => results.GetResultByNodeName("Empty").Check()).ErrorCode);
                    Assert.False(results.GetResultByNodeName("Empty").Busy);
                    Assert.Contains(results.GetResultByNodeName("Third").RecordId, ArchiveLines[1]);
                }
            }
        }

        [Fact]
        public void ABulkPutThrowsWhenARecordIsRejected()
        {
            using (IACNode bulk = writer.MakeRecordsBulkContainer())
            {
                bulk.AddChild(Record("One", "dave"));
                writer.PutRecordsBulk(bulk);
                Assert.Single(ArchiveLines);

                bulk.AddChild("Empty");
                Assert.Equal(Hrx.E_INVALIDARG, Assert.Throws<Hrx>(() => writer.PutRecordsBulk(bulk)).ErrorCode);
                Assert.Throws<Hrx>(() => writer.PutOneRecord(bulk));
            }
        }
    }
}
