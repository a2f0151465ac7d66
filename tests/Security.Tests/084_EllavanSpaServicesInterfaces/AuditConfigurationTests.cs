using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Spa.Services.Interfaces;
using Xunit;

namespace Security.Tests.SpaServicesInterfaces
{
    public class AuditConfigurationTests
    {
        private static readonly Guid ListItemId = Guid.NewGuid();

        // A farm with one web application, site, web, list and list item, as the SPA service
        // keeps the monitored tree.
        internal static AuditConfiguration Build()
        {
            var item = new ListItemAuditItem { Id = ListItemId, Name = "report.docx", Url = "http://sp/Shared/report.docx" };
            item.ItemAuditOperations.Add(new AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters>
            {
                Operation = ItemAuditOperation.ItemUpdated,
                OperationFilter = ItemLevelItemOperationFilters.ThisObject
            });
            var list = new ListAuditItem { Id = Guid.NewGuid(), Name = "Shared" };
            list.ListItems.Add(item);
            var web = new WebAuditItem { Id = Guid.NewGuid(), Name = "root" };
            web.Lists.Add(list);
            var site = new SiteAuditItem { Id = Guid.NewGuid(), Name = "sites/hr", Security = SecurityOperations.None };
            site.Webs.Add(web);
            var webApp = new WebAppAuditItem { Id = Guid.NewGuid(), Name = "SharePoint - 80" };
            webApp.Sites.Add(site);
            var farm = new FarmAuditItem { Id = Guid.NewGuid() };
            farm.WebApps.Add(webApp);

            var configuration = new AuditConfiguration(AuditConfiguration.GetCurrentVersion());
            configuration.MonitoredConfiguration.Farm = farm;
            return configuration;
        }

        internal static ListItemAuditItem TheListItem(AuditConfiguration configuration)
        {
            return configuration.MonitoredConfiguration.Farm.WebApps.Single().Sites.Single()
                .Webs.Single().Lists.Single().ListItems.Single();
        }

        [Fact]
        public void DataContractSerializerCarriesTheWholeTree()
        {
            var serializer = new DataContractSerializer(typeof(AuditConfiguration));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, Build());
            stream.Position = 0;

            var copy = (AuditConfiguration)serializer.ReadObject(stream);

            Assert.Equal("2.0", copy.Version);
            var item = TheListItem(copy);
            Assert.Equal(ListItemId, item.Id);
            Assert.Equal(ItemAuditOperation.ItemUpdated, item.ItemAuditOperations.Single().Operation);
        }

        private class TreeWalker : IAuditItemVisitor
        {
            public readonly List<string> Visited = new List<string>();

            public void Visit(FarmAuditItem auditItem) { Visited.Add("farm"); auditItem.WebApps.ToList().ForEach(x => x.Accept(this)); }
            public void Visit(WebAppAuditItem auditItem) { Visited.Add("webapp"); auditItem.Sites.ToList().ForEach(x => x.Accept(this)); }
            public void Visit(SiteAuditItem auditItem) { Visited.Add("site"); auditItem.Webs.ToList().ForEach(x => x.Accept(this)); }
            public void Visit(WebAuditItem auditItem) { Visited.Add("web"); auditItem.Lists.ToList().ForEach(x => x.Accept(this)); }
            public void Visit(ListAuditItem auditItem) { Visited.Add("list"); auditItem.ListItems.ToList().ForEach(x => x.Accept(this)); }
            public void Visit(ListItemAuditItem auditItem) { Visited.Add("item " + auditItem.Name); }
            public void Visit(SnapshotAuditItem auditItem) { Visited.Add("snapshot"); }
        }

        [Fact]
        public void VisitorReachesEveryLevelOfTheTree()
        {
            var walker = new TreeWalker();
            Build().MonitoredConfiguration.Farm.Accept(walker);

            Assert.Equal(new[] { "farm", "webapp", "site", "web", "list", "item report.docx" }, walker.Visited);
        }

        [Fact]
        public void CloneIsAnEqualCopyThatSharesNothing()
        {
            var source = Build();
            var clone = source.Clone();

            Assert.Equal(source.Version, clone.Version);
            Assert.True(source.MonitoredConfiguration.Farm.WebApps.SetEquals(clone.MonitoredConfiguration.Farm.WebApps));
            Assert.Equal(TheListItem(source), TheListItem(clone));

            TheListItem(clone).ClearMonitoredOperations();
            Assert.Single(TheListItem(source).ItemAuditOperations);
        }

        [Fact]
        public void VersionIsReadFromItsTextAndComparedWithTheCurrentOne()
        {
            var configuration = new AuditConfiguration();
            Assert.Null(configuration.GetVersionNumber());

            configuration.Version = "1.5";
            Assert.True(configuration.GetVersionNumber().CompareTo(AuditConfiguration.GetCurrentVersion()) < 0);

            configuration.Version = "2.0";
            Assert.Equal(0, configuration.GetVersionNumber().CompareTo(AuditConfiguration.GetCurrentVersion()));

            configuration.Version = "two";
            Assert.Null(configuration.GetVersionNumber());
        }
    }
}
