using System;
using System.Collections;
using System.IO;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.DMLAudit;
using Ellavan.SQLA.Library.Helpers;
using Xunit;

namespace Security.Tests.SQLALibrary
{
    public class ArchiveRecordTests
    {
        class Item : IItemInfo
        {
            public string Name { get; set; }
            public string Id => "item1";
            public IAccountInfo AccountInfo => null;
            public ItemType ItemType { get; set; }
            public string ItemTypeDescription => "SQL Server";
            public string AgName { get; set; }
        }

        [Fact]
        public void DmlAuditEntryBecomesAnActivityRecordAfterItsStringRoundTrip()
        {
            var entry = new DMLAuditEntry(new DateTime(2024, 3, 4, 5, 6, 7), ChangeType.ctModify, Guid.NewGuid(), @"CORP\ann", "WS01", "app;v2",
                "Sales", "Orders", "Price", "42", "10", "12", 1);
            var copy = (DMLAuditEntry)(string)entry;
            Assert.Equal("app;v2", copy.Application);
            Assert.Equal(entry.ChangeTime, copy.ChangeTime);
            Assert.Equal(entry.ModificationID, copy.ModificationID);

            SQLChange change = copy.ToSQLChangeElem();
            var moGuid = Guid.NewGuid();
            var item = new Item { Name = "AG01", ItemType = ItemType.AvailabilityGroup, AgName = "Sales AG" };
            IReadOnlyRecordDetails details = ARHelpers.GetDetail(change.arrDetails, new ArrayList(), out RecordDetails readOnly, change, item);
            IReadOnlyActivityRecord record = ARHelpers.GetActivityRecord(change, "SQL01", DateTime.UtcNow, details, moGuid, "Finance", item);

            Assert.Equal((int)ChangeType.ctModify, record.Action);
            Assert.Equal("//Sales/Orders#42", record.ObjectPath);
            Assert.Equal("SQLServer", record.ObjectType);
            Assert.Equal("SQL01", record.Where);
            Assert.Equal(@"CORP\ann", record.Account.Name);
            Assert.Equal("WS01", record.NetworkInfoItems.Single().Workstation);
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), record.Time);
            Assert.Equal(moGuid, record.ManagedObject);
            IReadOnlyPropertyChange price = Assert.Single(record.Details.Changes);
            Assert.Equal(("Price", "10", "12"), (price.Name, price.OldValue, price.NewValue));
            Assert.Equal(new[] { "RelatedTo=app;v2", "RealName=Sales AG" },
                record.Details.NameValueProperties.Select(p => p.Name + "=" + p.Value).ToArray());
            Assert.Empty(readOnly.Changes);
        }

        [Fact]
        public void WrongNumberOfFieldsIsRefused()
        {
            Assert.Throws<Exception>(() => (DMLAuditEntry)"2024-03-04;3;x");
        }

        [Fact]
        public void ZipperCompressesAFileAndReadsItsLines()
        {
            string file = Path.Combine(Path.GetTempPath(), "sqla-" + Guid.NewGuid().ToString("N") + ".snp");
            try
            {
                File.WriteAllLines(file, new[] { "a#1", "b#2" });
                Zipper.CompressFile(file);
                Assert.NotEqual((byte)'a', File.ReadAllBytes(file)[0]);
                Assert.Equal(new[] { "a#1", "b#2" }, Zipper.ReadFile(file).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
