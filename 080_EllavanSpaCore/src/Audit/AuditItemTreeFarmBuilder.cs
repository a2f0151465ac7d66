/*
 * Builds the audit item tree for a whole farm. GetWebAppItems resolves the central administration
 * web application, then lists every web application of the farm and keeps those not excluded by
 * URL filters. Each kept web application becomes a web-app item holding its site items. Site items
 * come from GetSites and are created by the factory with the farm-wide audit flag; when view
 * auditing applies, a single placeholder web item is attached. A caught service fault while
 * listing web applications is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public class AuditItemTreeFarmBuilder : AuditItemTreeBuilder
    {
        /// <summary>
        /// Passed to the factory for every site item this builder creates.
        /// </summary>
        private readonly bool _allFarmAudit;
        /// <summary>
        /// Enables the per-site view item and adds SiteCollectionViews to the audit type used for
        /// filtering.
        /// </summary>
        private readonly bool _allFarmViewAudit;
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        public AuditItemTreeFarmBuilder(ISharePointDataService service, IAuditItemFactory factory, IEnumerable<CustomAuditItem> excludeItems, IDataSetWriter<LogEventInfo> logWriter, bool allFarmAudit, bool allFarmViewAudit, CancellationToken cancellationToken)
            : base(service, factory, excludeItems, logWriter, cancellationToken)
        {
            _allFarmAudit = allFarmAudit;
            _allFarmViewAudit = allFarmViewAudit;
        }

		protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
		{
            WebApplication centralAdmin = GetCentralAdminWebApp(farmId);

			ThrowIfCancellationRequested();

            // Select is lazy, so ToList forces the site fetching and per-item cancellation checks
            // to happen inside this call rather than when the caller enumerates.
            return GetWebApps(farmId, centralAdmin.Id).Select(x =>
            {
                ThrowIfCancellationRequested();

                return CreateWebAppItem(
                    x,
                    GetSiteItems(x, centralAdmin.Id == x.Id),
                    centralAdmin.Id == x.Id
                    );
            })
            .ToList();
        }

        private IEnumerable<WebApplication> GetWebApps(Guid id, Guid centralAdminWebAppId)
        {
            // Central administration is kept even if its URLs match an exclusion. Any other web
            // app is dropped when any of its zone URLs is filtered for the current audit type. A
            // null from a caught fault becomes an empty list.
            return GetWebAppsFromSharepoint(id)?.Where(x => x.Id == centralAdminWebAppId || !IsFilteredAny(GetWebAppUrlsForAllZones(x), SharePointObjectType.WebApplication, GetSharePointAuditType()))
                ?? new List<WebApplication>();
        }

        private IEnumerable<WebApplication> GetWebAppsFromSharepoint(Guid id)
        {
            try
            {
                return GetService().GetWebApplications(id);
            }
            catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.FarmNotFoundException> e)
            {
                OnGetWebAppsError(id, e);
            }
            catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException> e)
            {
                OnGetWebAppsError(id, e);
            }
            // Reached only after one of the two caught fault types; any other exception propagates
            // to the caller.
            return null;
        }

		protected override IEnumerable<SiteAuditItem> GetSiteItems(WebApplication webApp, bool isCentralAdministration)
		{
            List<SiteAuditItem> items = new List<SiteAuditItem>();

            IEnumerable<Site> sites = GetSites(webApp, isCentralAdministration, GetSharePointAuditType());

            foreach (var siteCollection in sites)
            {
                // Example: with view auditing on and the site URL filtered only for
                // SiteCollectionViews, isViewEnable is false and the site gets no view item.
                bool isViewEnable = _allFarmViewAudit && !IsFiltered(siteCollection.Url, SharePointObjectType.SiteCollection, SharePointAuditType.SiteCollectionViews);
                items.Add(CreateSiteItem(siteCollection, isCentralAdministration, isViewEnable));
            }

            return items;
		}

        protected SiteAuditItem CreateSiteItem(Site site, bool isCentralAdministration, bool isViewEnable)
        {
            SiteAuditItem result = GetFactory()
                .Create(site, isCentralAdministration, _allFarmAudit);

            if (isViewEnable)
            {
                // The fake element id makes this configuration stand for all webs of the site
                // instead of one real web.
                WebSiteConfiguration webSiteConfiguration = new WebSiteConfiguration()
                {
                    Id = WebSiteConfiguration.AllWebSiteFakeElementId,
                    Site = site
                };

                result.Webs.Assign(GetFactory().Create(webSiteConfiguration, isCentralAdministration));
            }
            return result;
        }

        private void OnGetWebAppsError(Guid id, Exception e)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Could not get web applications for farm id: {0}", id), e);
            LogUtils.LogEvent(GetLogWriter(), EventsHelper.GetWebApplicationsUnexpectedError(e.Message));
        }

        private SharePointAuditType GetSharePointAuditType()
        {
            // The combined flag is passed to GetSites and IsFilteredAny, so view-specific
            // exclusions only take part when farm view auditing is on.
            return _allFarmViewAudit ? SharePointAuditType.None | SharePointAuditType.SiteCollectionViews : SharePointAuditType.None;
        }
    }
}
