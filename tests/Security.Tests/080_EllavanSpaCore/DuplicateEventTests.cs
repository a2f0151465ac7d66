using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;
using WebAuditOperation = Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class DuplicateEventTests : SpaStore
    {
        private sealed class Written : IDataSetWriter<Event>
        {
            public readonly List<Event> Events = new List<Event>();

            public void AppendRecord(Event record) => Events.Add(record);

            public void Flush()
            {
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void AnEventTheAgentDeliversTwiceGivesOneChange()
        {
            Store();
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url }) { FolderName = "item1" };
            IManagedObjectConfiguration configuration;
            using (var farm = Farm())
                configuration = new ConfigurationManager(Path.Combine(Dir, "config")).CreateItemConfiguration(farm, item, new NoLockPolicy());

            // The farm as monitored: one site with the default site operations.
            var site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
            var factory = new AuditItemFactory(AuditItemState.Applied, 30, new Clock());
            factory.SiteDefaultOperations.Assign(AuditItemDefaultOperations.GetDefaultSiteOperations());
            var monitored = factory.Create(new Farm { Id = Guid.NewGuid(), DisplayName = "Farm" });
            var webApp = factory.Create(new WebApplication { Id = site.WebApplicationId, DisplayName = "Intranet" });
            webApp.Sites.Add(factory.Create(new Site { Id = site.Id, DisplayName = "HR", Url = "http://intranet/sites/hr" }, false, true));
            monitored.WebApps.Add(webApp);
            configuration.AuditConfiguration.MonitoredConfiguration.Farm = monitored;

            var web = new WebSiteKey(Guid.NewGuid(), site);
            Func<string, WebSiteEvent> moved = to => new WebSiteEvent(new WebSiteKey(web), WebAuditOperation.WebMoved)
            {
                Time = new DateTime(2026, 1, 1, 9, 0, 0),
                Url = "http://intranet/sites/hr/" + to,
                UserLogin = @"CORP\ann",
                SiteUrl = "http://intranet/sites/hr",
                RelativeUrl = "/sites/hr/old",
                NewRelativeUrl = "/sites/hr/" + to,
            };
            var written = new Written();
            using (var chain = new EventProcessorFactory(configuration, written).Create())
            {
                chain.ProcessEvent(moved("news"));
                chain.ProcessEvent(moved("news"));
                chain.ProcessEvent(moved("archive"));
            }

            var changes = written.Events.Select(new AuditChangeFactory(CultureInfo.InvariantCulture, VisibilityMasks.Visible).Create).ToList();
            Assert.Equal(new[] { "http://intranet/sites/hr/news", "http://intranet/sites/hr/archive" }, changes.Select(x => x.ObjectUrl));
            Assert.All(changes, x => Assert.Equal(AuditChangeType.Moved, x.ChangeType));
        }
    }
}
