using System;
using System.Linq;
using System.ServiceModel;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Xunit;

namespace Security.Tests.SharePointAudit
{
    [Collection("SharePoint farm")]
    public class ManagementServiceTests : SharePointFarm
    {
        [Fact]
        public void BrowsesTheFarmThroughTheHostAndFaultsOnAnUnknownSite()
        {
            var service = Client<ISharePointDataService>("Ellavan.SharePoint.Audit.Services.Interfaces.ISharePointDataService");

            Assert.Equal(FarmId, service.GetFarm().Id);
            Assert.Contains(service.GetWebApplications(FarmId), a => a.Id == WebAppId && a.DisplayName == "Portal");
            var site = service.GetSites(WebAppId).Single();
            Assert.Equal(SiteId, site.Id);
            var siteKey = new SiteKey(SiteId, WebAppId);
            var root = service.GetRootWebSite(siteKey);
            Assert.Equal(RootWebId, root.Id);
            Assert.Equal(new[] { RootWebId, SubWebId }, service.GetAllWebSites(siteKey).Select(w => w.Id).OrderBy(i => i));
            var webKey = new WebSiteKey(RootWebId, siteKey);
            Assert.Equal(SubWebId, service.GetChildWebSites(webKey).Single().Id);
            var list = service.GetLists(webKey, null, null).Single();
            Assert.Equal(ListId, list.Id);
            var items = service.GetChildItems(new ListKey(ListId, webKey), 10);
            Assert.Equal(new[] { "First task", "Second task" }, items.Items.Select(i => i.DisplayName));
            Assert.Equal("Owners", service.GetGroups(siteKey).Single().LoginName);

            var fault = Assert.Throws<FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.SiteNotFoundException>>(() => service.GetRootWebSite(new SiteKey(Guid.NewGuid(), WebAppId)));
            Assert.NotNull(fault.Detail);
        }
    }
}
