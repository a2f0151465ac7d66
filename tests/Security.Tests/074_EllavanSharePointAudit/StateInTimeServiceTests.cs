using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Xunit;

namespace Security.Tests.SharePointAudit
{
    [Collection("SharePoint farm")]
    public class StateInTimeServiceTests : SharePointFarm
    {
        [Fact]
        public void DumpsTheFarmTheFiltersLetThrough()
        {
            var service = Client<IStateInTimeService>("Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService");
            var siteKey = new SiteKey(SiteId, WebAppId);

            service.UpdateConfiguration(new SitConfiguration { AllFarm = false });
            Assert.Empty(service.GetSiteCollections(WebAppId));

            service.UpdateConfiguration(new SitConfiguration { AllFarm = true, CollectListItems = true });
            var app = service.GetWebApplications().Single(a => a.Name == "Portal");
            Assert.Single(app.PermissionPolicies);
            Assert.Single(service.GetSiteCollections(WebAppId));
            var root = service.GetWebSites(siteKey).Single(w => w.Name == "Team");
            Assert.Equal(new[] { "Owners" }, root.SharePointGroups.Select(g => g.Name));
            Assert.Single(root.RoleAssignments);
            var content = service.GetSiteContent(new WebSiteKey(RootWebId, siteKey));
            Assert.Contains(content, c => c is STList && c.Name == "Tasks");
            var item = content.OfType<STListItem>().Single(c => c.Name == "First task");
            Assert.True(item.HasUniqueRoleAssignments);
            Assert.Equal(1073741829, item.RoleAssignments.Single().LevelId);
            Assert.False(content.OfType<STListItem>().Single(c => c.Name == "Second task").HasUniqueRoleAssignments);
        }
    }
}
