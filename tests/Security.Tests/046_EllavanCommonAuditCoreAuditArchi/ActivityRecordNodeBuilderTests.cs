using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Xunit;
using Names = Ellavan.Common.AuditCore.AuditArchive.Names;

namespace Security.Tests.AuditArchive
{
    public class ActivityRecordNodeBuilderTests
    {
        static readonly Guid AuditSystem = new Guid("11111111-2222-3333-4444-555555555555");
        static readonly Guid ManagedObject = new Guid("66666666-7777-8888-9999-000000000000");
        static readonly DateTime When = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);

        internal static ActivityRecord MakeRecord(params PropertyChange[] changes)
        {
            return new ActivityRecord(AuditSystem, ManagedObject, 2, When)
            {
                ObjectType = "user",
                ObjectPath = @"CORP\Users\jsmith",
                Where = "dc1.corp.local",
                ManagedObjectName = "corp.local",
                Account = new Account { Name = @"CORP\admin" },
                NetworkInfoItems = new[] { new NetworkInfo { Workstation = "WS7", MacAddress = "00-11-22-33-44-55" } },
                Details = new RecordDetails
                {
                    Properties = new[] { new PropertyValue { Name = "Department", Value = "Sales" } },
                    Changes = changes,
                },
            };
        }

        internal static IACNode Build(ActivityRecord record, ActivityRecordNodeBuilder builder = null)
        {
            builder = builder ?? new ActivityRecordNodeBuilder(new NodeFactory());
            builder.ProductId = 5;
            builder.ActivityRecord = record;
            builder.NodeTime = record.Time;
            return builder.Create();
        }

        [Fact]
        public void BuildsARecordNodeWithWhoWhatWhereWhenAndBeforeAfterValues()
        {
            var title = new PropertyChange { Name = "Title", OldValue = "Clerk", NewValue = "Manager" };
            var phone = new PropertyChange { Name = "Phone", OldValue = "1", NewValue = "2" };
            var excluder = new ActivityRecordNodeExcludeAttributesBuilder { IsArchiveOnlyPropertyChanges = new[] { phone } };
            var builder = new ActivityRecordNodeBuilder(new NodeFactory()) { AttributesBuilder = excluder };

            using (IACNode node = Build(MakeRecord(title, phone), builder))
            {
                Assert.Equal(Names.ActivityRecord.NodeType, node.NodeType);
                Assert.Equal(2, node.GetAttributeInt32(Names.ActivityRecord.Action));
                Assert.Equal(@"CORP\Users\jsmith", node.GetAttributeString(Names.ActivityRecord.ObjectPath));
                Assert.Equal("dc1.corp.local", node.GetAttributeString(Names.ActivityRecord.Where));
                Assert.Equal(When, DateTime.FromFileTimeUtc(node.GetAttributeInt64(Names.ActivityRecord.Time)));
                Assert.Equal(AuditSystem, node.GetAttributeGuid(Names.ActivityRecord.AuditSystem));

                // Children: account, network info, details, in that order.
                Assert.Equal(3u, node.ChildCount);
                IACNode account = node.GetChildByIndex(0);
                Assert.Equal(Names.ActivityRecord.Account.NodeType, account.NodeType);
                Assert.Equal(@"CORP\admin", account.GetAttributeString(Names.ActivityRecord.Account.Name));
                Assert.Equal(new[] { "WS7" }, node.GetChildByIndex(1).GetAttributeMVString(Names.ActivityRecord.NetworkInfo.Workstation));

                IACNode details = node.GetChildByIndex(2);
                Assert.Equal(new[] { Names.PropertyValue.NodeType, Names.PropertyChange.NodeType, Names.PropertyChange.NodeType },
                    details.ChildrenDict.Values.Select(c => c.NodeType).ToArray());
                Assert.Equal("Sales", details.GetChildByIndex(0).GetAttributeString(Names.PropertyValue.Value));
                IACNode titleNode = details.GetChildByIndex(1), phoneNode = details.GetChildByIndex(2);
                Assert.Equal("Clerk", titleNode.GetAttributeString(Names.PropertyChange.OldValue));
                Assert.Equal("Manager", titleNode.GetAttributeString(Names.PropertyChange.NewValue));

                // Only the change named to the exclude builder is marked archive-only.
                var extra = phoneNode.AttributesDict.Keys.Except(titleNode.AttributesDict.Keys).Single();
                Assert.True(phoneNode.GetAttributeBool(extra));
            }
        }

        [Fact]
        public void ValidationRejectsMissingWhatAndEmptyIdsUnlessTurnedOff()
        {
            var record = MakeRecord();
            record.ObjectPath = null;
            Assert.Throws<ArgumentNullException>(() => Build(record));

            record.ObjectPath = "x";
            record.AuditSystem = Guid.Empty;
            Assert.Throws<ArgumentOutOfRangeException>(() => Build(record));

            using (IACNode node = Build(record, new ActivityRecordNodeBuilder(new NodeFactory()) { ValidateData = false }))
                Assert.Equal(Guid.Empty, node.GetAttributeGuid(Names.ActivityRecord.AuditSystem));
        }

        [Fact]
        public void NoDetailsNodeWhenNoDetailYieldsANode()
        {
            var record = MakeRecord();
            record.Details = new RecordDetails { Changes = new PropertyChange[] { null } };
            record.NetworkInfoItems = null;

            using (IACNode node = Build(record))
                Assert.Equal(1u, node.ChildCount);
        }

        [Fact]
        public void MembershipBuilderPutsTheMembershipIdOnTheAccount()
        {
            var id = Guid.NewGuid();
            var builder = new Ellavan.Common.AuditCore.AuditArchive.Membership.ActivityRecordNodeBuilder(new NodeFactory()) { MembershipId = id };

            using (IACNode node = Build(MakeRecord(), builder))
                Assert.Equal(id, node.GetChildByIndex(0).GetAttributeGuid(Names.ActivityRecord.Account.Id));
        }
    }
}
