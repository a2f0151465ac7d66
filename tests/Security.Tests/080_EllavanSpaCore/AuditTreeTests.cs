using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using Xunit;
using SharePointObjectType = Ellavan.Spa.Services.Interfaces.SharePointObjectType;

namespace Security.Tests.SpaCore
{
    internal sealed class Clock : IDateTimeProvider
    {
        public DateTime UtcNow => new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public DateTime Now => UtcNow;
    }

    public class AuditTreeTests
    {
        private static readonly Guid FarmId = Guid.NewGuid(), CentralAdminId = Guid.NewGuid(), IntranetId = Guid.NewGuid();
        private static readonly Guid AdminSiteId = Guid.NewGuid(), HrId = Guid.NewGuid(), TempId = Guid.NewGuid();

        /// <summary>
        /// The agent's data service as the tree builders ask it: a farm with central administration
        /// (one site) and an intranet with the sites hr and tmp.
        /// </summary>
        private sealed class FarmService : RealProxy
        {
            public FarmService() : base(typeof(ISharePointDataService)) { }

            private static WebApplication WebApp(Guid id, string name, string url)
            {
                var webApp = new WebApplication { Id = id, DisplayName = name };
                webApp.AlternateUrls.Add(new AlternateUrl(url, UrlZone.Default));
                return webApp;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var admin = WebApp(CentralAdminId, "Central Administration", "http://ca:2013");
                object result;
                switch (call.MethodName)
                {
                    case "GetFarm":
                        result = new Farm { Id = FarmId, DisplayName = "Farm" };
                        break;
                    case "GetCentralAdminWebApp":
                        result = admin;
                        break;
                    case "GetWebApplications":
                        result = new List<WebApplication> { admin, WebApp(IntranetId, "Intranet", "http://intranet") };
                        break;
                    case "GetSites":
                        result = (Guid)call.InArgs[0] == CentralAdminId
                            ? new List<Site> { new Site { Id = AdminSiteId, DisplayName = "Admin", Url = "http://ca:2013", RelativeUrl = "/" } }
                            : new List<Site>
                            {
                                new Site { Id = HrId, DisplayName = "HR", Url = "http://intranet/sites/hr", RelativeUrl = "/sites/hr" },
                                new Site { Id = TempId, DisplayName = "Temp", Url = "http://intranet/sites/tmp", RelativeUrl = "/sites/tmp" },
                            };
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TheFarmBuilderBuildsTheFarmTreeWithoutExcludedSitesAndTheConverterGivesTheAgentItsSiteConfigurations()
        {
            var factory = new AuditItemFactory(AuditItemState.Applied, 30, new Clock());
            factory.SiteDefaultOperations.Assign(AuditItemDefaultOperations.GetDefaultSiteOperations());
            factory.SiteCentralAdministrationSecurity = (Ellavan.Spa.Services.Interfaces.SecurityOperations)2047;
            var excluded = new[] { new CustomAuditItem { Url = "http://intranet/sites/tmp*", ObjectType = SharePointObjectType.WebSite, AuditType = SharePointAuditType.ItemLevel } };
            var events = new List<LogEventInfo>();

            var farm = new AuditItemTreeFarmBuilder((ISharePointDataService)new FarmService().GetTransparentProxy(), factory, excluded,
                new LogEventsCollection(events), true, false, CancellationToken.None).Build();

            Assert.Empty(events);
            Assert.Equal(FarmId, farm.Id);
            Assert.True(farm.Snapshot.Enabled);
            var admin = farm.WebApps.Single(x => x.Id == CentralAdminId);
            Assert.True(admin.IsCentralAdministration);
            Assert.Equal(new[] { AdminSiteId }, admin.Sites.Select(x => x.Id));
            var intranet = farm.WebApps.Single(x => x.Id == IntranetId);
            Assert.False(intranet.IsCentralAdministration);
            var hr = Assert.Single(intranet.Sites);
            Assert.Equal(HrId, hr.Id);
            Assert.Equal(30, hr.AuditLogTrimmingRetention);

            var configuration = new AuditConfigurationConverter(farm).Convert();

            var sites = configuration.SiteConfigurations.ToDictionary(x => x.Id.Id);
            Assert.Equal(new[] { AdminSiteId, HrId }.OrderBy(x => x), sites.Keys.OrderBy(x => x));
            Assert.Equal(IntranetId, sites[HrId].Id.WebApplicationId);
            Assert.Contains(Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation.WebMoved, sites[HrId].WebOperations);
            Assert.Empty(sites[AdminSiteId].WebOperations);
            Assert.Equal(30, sites[HrId].AuditLogTrimmingRetention);
        }
    }
}
