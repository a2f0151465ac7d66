using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Xunit;

namespace Security.Tests.SharePointAuditServices
{
    public class EventContractTests
    {
        private static readonly SiteKey Site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
        private static readonly ListKey List = new ListKey(Guid.NewGuid(), new WebSiteKey(Guid.NewGuid(), Site));

        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, value);
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }

        [Fact]
        public void AuditEventCollectionCarriesEachEventKind()
        {
            var collection = new AuditEventCollection { HasMoreItems = true, LastEventsInfo = new EventsInfo(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc)) };
            collection.Items.Add(new EventData(new ListItemUpdatedEvent(new ListItemKey(Guid.NewGuid(), List)) { ItemType = ListItemType.Document, DisplayName = "report.docx", UserLogin = "corp\\ann" }));
            collection.Items.Add(new EventData(new ListItemFileMovedEvent(new ListItemKey(Guid.NewGuid(), List)) { ItemType = ListItemType.Document, BeforeUrl = "a/x.txt", AfterUrl = "b/x.txt" }));
            collection.Items.Add(new EventData(new ListEvent(List, ListAuditOperation.ListAdded) { Title = "Shared" }));
            collection.Items.Add(new EventData(new ReceiverErrorEvent(Site) { Message = "queue full", CorrelationId = null }));

            var copy = RoundTrip(collection);

            Assert.True(copy.HasMoreItems);
            Assert.Equal(collection.LastEventsInfo.Time, copy.LastEventsInfo.Time);
            var updated = Assert.IsType<ListItemUpdatedEvent>(copy.Items[0].Event);
            Assert.Equal("report.docx", updated.DisplayName);
            Assert.Equal(ItemAuditOperation.ItemUpdated, updated.Operation);
            Assert.Equal(Site, updated.SiteKey);
            Assert.Equal("b/x.txt", Assert.IsType<ListItemFileMovedEvent>(copy.Items[1].Event).AfterUrl);
            Assert.Equal(ListAuditOperation.ListAdded, Assert.IsType<ListEvent>(copy.Items[2].Event).Operation);
            Assert.Equal("queue full", Assert.IsType<ReceiverErrorEvent>(copy.Items[3].Event).Message);
            Assert.Empty(copy.CustomItems);
        }

        [Fact]
        public void ViewEventCollectionKeepsListItemViews()
        {
            var collection = new ViewEventCollection();
            collection.Items.Add(new ListItemViewEvent { ItemType = AuditEventItemType.ListItem, ListTitle = "Shared", ListRootFolderUrl = "http://sp/Shared" });
            collection.CustomItems.Add(new CustomSharePointEvent { EventData = "<raw/>" });

            var copy = RoundTrip(collection);

            Assert.Equal("http://sp/Shared", Assert.IsType<ListItemViewEvent>(copy.Items.Single()).ListRootFolderUrl);
            Assert.Equal("<raw/>", copy.CustomItems.Single().EventData);
        }

        private class Dispatch : IContextEventVisitor<List<string>>
        {
            public void Visit(List<string> c, SiteCollectionEvent s) => c.Add("site");
            public void Visit(List<string> c, WebSiteEvent s) => c.Add("web");
            public void Visit(List<string> c, ListEvent s) => c.Add("list");
            public void Visit(List<string> c, ListItemEvent s) => c.Add("item");
            public void Visit(List<string> c, ListItemAddedEvent s) => c.Add("added");
            public void Visit(List<string> c, ListItemAttachmentDeletedEvent s) => c.Add("attachment deleted");
            public void Visit(List<string> c, ListItemAttachmentAddedEvent s) => c.Add("attachment added");
            public void Visit(List<string> c, ListItemCheckedOutEvent s) => c.Add("checked out");
            public void Visit(List<string> c, ListItemCheckedInEvent s) => c.Add("checked in");
            public void Visit(List<string> c, ListItemFileMovedEvent s) => c.Add("moved");
            public void Visit(List<string> c, ListItemFileConvertedEvent s) => c.Add("converted");
            public void Visit(List<string> c, ListItemUpdatedEvent s) => c.Add("updated");
            public void Visit(List<string> c, ListItemDeletedEvent s) => c.Add("deleted");
            public void Visit(List<string> c, ListItemUncheckedOutEvent s) => c.Add("unchecked out");
            public void Visit(List<string> c, CustomSPEvent s) => c.Add("custom");
            public void Visit(List<string> c, ReceiverErrorEvent s) => c.Add("receiver error");
        }

        [Fact]
        public void EachEventReachesItsOwnVisitOverload()
        {
            var key = new ListItemKey(Guid.NewGuid(), List);
            var events = new Event[]
            {
                new ListItemAddedEvent(key), new ListItemDeletedEvent(key), new ListItemFileConvertedEvent(key),
                new CustomSPEvent(List.WebSiteKey, Guid.NewGuid()), new ReceiverErrorEvent(Site)
            };
            var visited = new List<string>();
            foreach (var e in events)
            {
                e.AcceptVisitor(visited, new Dispatch());
            }

            Assert.Equal(new[] { "added", "deleted", "converted", "custom", "receiver error" }, visited);
            Assert.All(events, e => Assert.Equal(Site, e.SiteKey));
        }
    }
}
