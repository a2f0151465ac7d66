/*
 * Builds the audit tree from an explicit list of site collection URLs. Each URL is resolved
 * through the service; unresolved URLs are logged and skipped. The resolved sites are grouped
 * under their parent web applications by SharePointObjectHelper, using Suitable as the predicate.
 * A site is dropped when any zone URL of its web app or of itself is filtered. Each group becomes
 * a web-app item whose site items are created directly by the factory, and central administration
 * is recognised by comparing ids.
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
    public class AuditItemTreeSiteBuilder : AuditItemTreeBuilder
    {
        private readonly SharePointObjectHelper _helper;
        /// <summary>
        /// OrdinalIgnoreCase means two URLs differing only in letter case are resolved once.
        /// </summary>
        private readonly HashSet<string> _siteUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        
        public AuditItemTreeSiteBuilder(ISharePointDataService service, IAuditItemFactory factory, IEnumerable<string> siteUrls, IEnumerable<CustomAuditItem> excludeItems, IDataSetWriter<LogEventInfo> logWriter, CancellationToken cancellationToken)
            : base(service, factory, excludeItems, logWriter, cancellationToken)
        {
            _siteUrls.Assign(siteUrls);
            // The helper gets the same log writer and cancellation token as this builder.
            _helper = new SharePointObjectHelper(logWriter, cancellationToken);
        }

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

		protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
		{
            WebApplication centralAdmin = GetCentralAdminWebApp(farmId);

			ThrowIfCancellationRequested();

            IEnumerable<Site> sites = GetSites(farmId);

			ThrowIfCancellationRequested();

            return GetWebAppItems(farmId, sites)
                    .Select(x =>
                    {
                        ThrowIfCancellationRequested();

                        return CreateWebAppItem(
                            x.Key,
                            x.Value.Select(y => GetFactory().Create(y, centralAdmin.Id == x.Key.Id, true)),
                            centralAdmin.Id == x.Key.Id
                            );
                    })
                    .ToList();
        }

        private IEnumerable<KeyValuePair<WebApplication, ICollection<Site>>>GetWebAppItems(Guid farmId, IEnumerable<Site> sites)
        {
            // Suitable is called per web app and site pair to decide which sites stay in the
            // grouping.
            return _helper.GetParentWebApps(GetService(), farmId, sites, Suitable);
        }

        private bool Suitable(WebApplication webApp, Site site)
        {
            return !IsFilteredSiteAndWebApp(webApp, site);
        }

        private bool IsFilteredSiteAndWebApp(WebApplication webApp, Site site)
        {
            IEnumerable<string> webAppUrls = GetWebAppUrlsForAllZones(webApp);
            IEnumerable<string> siteUrls = GetSiteUrlsForAllZones(webApp, site);

            // These checks pass no audit type, unlike the farm builder's web-app filtering. A
            // match on either the web app or the site excludes the pair.
            return IsFilteredAny(webAppUrls, SharePointObjectType.WebApplication) ||
                   IsFilteredAny(siteUrls, SharePointObjectType.SiteCollection);
        }
        
        private IEnumerable<Site> GetSites(Guid farmId)
        {
            string siteUrl = null;
            var result = new List<Site>();

            foreach (var url in _siteUrls)
            {
                siteUrl = url;

                ThrowIfCancellationRequested();

                Site site = GetSiteCollectionByUrl(farmId, siteUrl);
                // Null comes either from the service itself or from a caught fault. In the fault
                // case the error is logged twice: once in OnGetSiteCollectionByUrlError and again
                // here.
                if (site == null)
                {
                    Log.Error(string.Format(CultureInfo.InvariantCulture, "Site collection is absent in the list for: {0}", siteUrl));
                    LogUtils.LogEvent(GetLogWriter(), EventsHelper.CannotGetSiteCollectionByUrlEvent(siteUrl));
                    continue;
                }
                result.Add(site);
            }
            return result;
        }

        private Site GetSiteCollectionByUrl(Guid farmId, string siteUrl)
        {
            try
            {
                return GetService().GetSiteCollectionByUrl(farmId, siteUrl);
            }
            catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.FarmNotFoundException> e)
            {
                OnGetSiteCollectionByUrlError(farmId, siteUrl, e);
            }
            catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException> e)
            {
                OnGetSiteCollectionByUrlError(farmId, siteUrl, e);
            }
            // Only FarmNotFoundException and ServerRuntimeException faults are turned into null;
            // other exceptions propagate.
            return null;
        }

        private void OnGetSiteCollectionByUrlError(Guid farmId, string siteUrl, Exception e)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Could not get site collection for url: {0} and farmId: {1}", siteUrl, farmId), e);
            // Writes to both the class logger and the event data set writer.
            LogUtils.LogEvent(GetLogWriter(), EventsHelper.GetSiteCollectionByUrlUnexpectedError(siteUrl, e.Message));
        }
    }
}
