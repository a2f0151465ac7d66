extern alias SCMLib;
using System;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.WSA.Common;
using Security.Tests.AuditCore;
using SCMLib::Ellavan.WSA.ChangesProcessing;
using SCMLib::SCMLib.DatabaseManagement;
using SCMLib::SCMLib.Omits;
using Xunit;
using Names = Ellavan.Common.AuditCore.AuditArchive.Names;

namespace Security.Tests.WSAChangesProcessing
{
    [Collection("AuditCore store")]
    public class AcNodeConverterTests : StoreFolderTest
    {
        // Names.CommonNames.IsArchiveOnly is internal; its name is a hidden string's id.
        const string IsArchiveOnly = "230207723";
        static readonly Guid AuditSystem = Guid.NewGuid(), ManagedObject = Guid.NewGuid(), Correlation = Guid.NewGuid();
        static readonly DateTime When = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);

        static AcNodeConverter Converter() => new AcNodeConverter(7, AuditSystem, "mo1", ManagedObject, "srv1",
            new OmitRecordOrDetails(OmitRecordOrDetails.ReadLines(new[]
            {
                @"mo1, alice, srv1, Win32_Service, *Spooler*, StartMode",
                @"mo1, bob, srv1, Win32_Service, *Spooler*, *",
            }, null), "mo1"),
            new ItemDisplayInfo("Windows Server", "srv1", "1"));

        static ScEvent Event(params string[] who)
        {
            var change = new ScEvent
            {
                ChangeType = ChangeType.Modify, ObjectType = "Win32_Service", ObjectPath = @"srv1\Services\Spooler",
                ObjectPathLocal = @"Services\Spooler", SubjectCorrelationId = Correlation,
            };
            foreach (string name in who)
                change.WhoData.Add(new SubjectData(name, When));
            change.Details.Add(new PropertyChange { Name = "StartMode", OldValue = "Auto", NewValue = "Manual" });
            change.Details.Add(new PropertyChange { Name = "PathName", OldValue = "a.exe", NewValue = "b.exe" });
            return change;
        }

        static IACNode[] Children(IACNode node, string nodeType) => node.ChildrenDict.Values.Where(c => c.NodeType == nodeType).ToArray();

        [Fact]
        public void ConvertsAnEventIntoOneRecordNodeMarkingWhatTheOmitListOmitsAsArchiveOnly()
        {
            AcNodeConverter converter = Converter();
            IACNode node = Assert.Single(converter.Convert(Event("alice")));

            Assert.Equal(Names.ActivityRecord.NodeType, node.NodeType);
            Assert.Equal((int)ChangeType.Modify, node.GetAttributeInt32(Names.ActivityRecord.Action));
            Assert.Equal(When, DateTime.FromFileTimeUtc(node.GetAttributeInt64(Names.ActivityRecord.Time)));
            Assert.Equal("srv1", node.GetAttributeString(Names.ActivityRecord.Where));
            Assert.Equal(ManagedObject, node.GetAttributeGuid(Names.ActivityRecord.ManagedObject));
            Assert.Equal(AuditSystem, node.GetAttributeGuid(Names.ActivityRecord.AuditSystem));
            Assert.Equal("Win32_Service", node.GetAttributeString(Names.ActivityRecord.ObjectType));
            Assert.Equal(@"Services\Spooler", node.GetAttributeString(Names.ActivityRecord.ObjectPath));
            Assert.Equal(Correlation, node.GetAttributeGuid(Names.ActivityRecord.CorrelationId));
            Assert.Null(node.CheckAttribute(IsArchiveOnly));
            Assert.Equal("alice", Children(node, Names.ActivityRecord.Account.NodeType).Single().GetAttributeString(Names.ActivityRecord.Account.Name));
            IACNode[] changes = node.ChildrenDict.Values.SelectMany(d => Children(d, Names.PropertyChange.NodeType)).ToArray();
            Assert.Equal(new[] { "StartMode", "PathName" }, changes.Select(c => c.GetAttributeString(Names.PropertyChange.Name)));
            Assert.Equal("Manual", changes[0].GetAttributeString(Names.PropertyChange.NewValue));
            Assert.Equal(new[] { true, false }, changes.Select(c => c.CheckAttribute(IsArchiveOnly) != null));

            // The node goes into the archive through 042's writer.
            AuditArchiveWriterFactory.GetInstance().PutOneRecord(node);
            string line = File.ReadAllLines(Path.Combine(Dir, "AuditArchive.log")).Single();
            Assert.Contains("alice", line);
            Assert.Contains("StartMode", line);

            // A rule omitting every detail makes the whole record archive-only.
            IACNode omitted = Assert.Single(converter.Convert(Event("bob")));
            Assert.True(omitted.GetAttributeBool(IsArchiveOnly));
        }

        [Fact]
        public void AnEventNeedsExactlyOneSubject()
        {
            AcNodeConverter converter = Converter();
            Assert.Throws<ArgumentException>(() => converter.Convert(Event()));
            Assert.Throws<ArgumentException>(() => converter.Convert(Event("alice", "bob")));
        }
    }
}
