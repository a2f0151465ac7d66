using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;
using Ellavan.SQLA.EventsLibrary.Event.Processors;
using Xunit;

namespace Security.Tests.SQLAEvents
{
    public class EventProcessingTests
    {
        sealed class Item : IItemInfo
        {
            public string Name => "SQL01";
            public string Id => "item1";
            public IAccountInfo AccountInfo => null;
            public ItemType ItemType => ItemType.Server;
            public string ItemTypeDescription => "SQL Server";
            public string AgName => null;
        }

        static SqlEvent Insert(string table, string user, string host, int minute) => new SqlEvent
        {
            EventClass = SqlEvent.AuditSchemaObjectAccess,
            Permissions = SqlEvent.PermissionInsert,
            DatabaseId = 5,
            DatabaseName = "Sales",
            SchemaName = "dbo",
            ObjectName = table,
            NTDomainName = "CORP",
            NTUserName = user,
            HostName = host,
            StartTime = new DateTime(2026, 1, 1, 10, minute, 0)
        };

        [Fact]
        public void DmlProcessorKeepsAuditedTablesDropsOmitsAndMergesRepeats()
        {
            var processor = new DmlEventProcessor(new List<int> { 6 },
                new Dictionary<int, HashSet<string>> { { 5, new HashSet<string> { "dbo.Orders" } } },
                new Dictionary<OmitType, List<string>> { { OmitType.Workstation, new List<string> { "BUILD*" } } })
            { Enabled = true };
            // One omit element (account and workstation set) omits only what matches both.
            var omit = new MultipleEventFilter(new IEventFilter[]
            {
                new OmitAccountFilter { Domain = "CORP", Account = "svc" },
                new OmitWorkstationFilter { Workstation = "WS9" }
            }, FilterOperator.Or);
            var filter = new MultipleEventFilter(new IEventFilter[]
            {
                new MultipleEventFilter(new[] { new IncludeDbEventFilter { DbName = "sales" } }, FilterOperator.Or),
                new MultipleEventFilter(new[] { omit }, FilterOperator.And)
            }, FilterOperator.And);
            processor.Configure(Guid.NewGuid(), filter, new MergeEventBuffer(TimeSpan.FromMinutes(1), new SqlEventEqualityComparer()),
                new Server("SQL01"), "Finance SQL", new Item(), 60000);

            processor.Process(Insert("Orders", "ann", "WS1", 0));
            processor.Process(Insert("Orders", "ann", "WS1", 0));
            processor.Process(Insert("Orders", "ann", "WS1", 5));
            processor.Process(Insert("Customers", "ann", "WS1", 0));
            processor.Process(Insert("Orders", "svc", "WS9", 0));
            processor.Process(Insert("Orders", "svc", "WS1", 0));
            processor.Process(Insert("Orders", "bob", "BUILD7", 0));
            var otherDb = Insert("Orders", "ann", "WS1", 0);
            otherDb.DatabaseId = 6;
            processor.Process(otherDb);

            var records = processor.TakeRecords();
            Assert.Equal(new[] { @"CORP\ann", @"CORP\ann", @"CORP\svc" }, records.Select(r => r.Account.Name));
            Assert.All(records, r => Assert.Equal("SQL01", r.Where));
            Assert.Empty(processor.TakeRecords());
        }
    }
}
