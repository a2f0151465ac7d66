/*
 * Builds the audit tree for an explicit list of web site URLs. The URLs are resolved one by one
 * against the farm, and unresolvable ones are logged and skipped. The resolved web sites are
 * grouped by their parent site collection, and parent web applications are fetched for those site
 * collections, dropping any web application and site pair caught by an exclusion filter. Each
 * remaining web application becomes an item holding site items, and each site item holds only the
 * requested webs. Cancellation is checked between the stages and per URL and web application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Common.Logging;
using System.Globalization;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Services.Interfaces;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using ServerRuntimeException = EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Restricts the audit to named web sites rather than whole web applications or site
    /// collections.
    /// </summary>
    public class AuditItemTreeWebSiteBuilder : AuditItemTreeBuilder
    {
        public AuditItemTreeWebSiteBuilder(ISharePointDataService service,
            IAuditItemFactory factory,
            IEnumerable<string> webSiteUrls,
            IEnumerable<CustomAuditItem> excludeItems,
            IDataSetWriter<LogEventInfo> logWriter,
            CancellationToken cancellationToken)
            : base(service, factory, excludeItems, logWriter, cancellationToken)
        {
            // Field initializers run before this body, so the set already exists here, and URLs
            // that differ only by letter case collapse to one entry.
            _webSitesToAudit.Assign(webSiteUrls);
            _objectHelper = new SharePointObjectHelper(logWriter, cancellationToken);
        }

        private static readonly ILog _log = LogManager.GetCurrentClassLogger();
        private readonly SharePointObjectHelper _objectHelper;
        /// <summary>
        /// Compared case-insensitively, so "/Sites/A" and "/sites/a" are resolved against the
        /// service only once.
        /// </summary>
        private readonly HashSet<string> _webSitesToAudit = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(System.Guid farmId)
        {
            var centralAdminWebApp = GetCentralAdminWebApp(farmId);

            ThrowIfCancellationRequested();
            var comparer = new SiteComparer();
            var webSiteComparer = new WebSiteComparer();
            var webSites = GetWebSites(farmId);
            // Groups by site Id, not by reference, so two web sites whose Site objects are
            // separate instances with the same Id land in one group; within a group, web sites
            // with the same Id are kept once.
            var webSiteGroups = webSites.GroupBy(x => x.Site, x => x, comparer).ToDictionary(x => x.Key, x => x.Select(y => y).ToHashSet(webSiteComparer), comparer);

            ThrowIfCancellationRequested();

            // The predicate is handed each web application and site pair, and a pair is kept only
            // when none of the exclusion filters in IsFilteredOut match it.
            var webApps = _objectHelper.GetParentWebApps(GetService(), farmId, webSiteGroups.Select(x => x.Key),
                (webApp, site) => !IsFilteredOut(webApp, site)).Select(webAppItem =>
                {
                    ThrowIfCancellationRequested();
                    // A web application is flagged as Central Administration by matching its Id
                    // against the farm's Central Administration web application, and its sites
                    // inherit that flag.
                    return CreateWebAppItem(webAppItem.Key,
                        webAppItem.Value.Select(site => CreateSiteItem(site,
                            centralAdminWebApp.Id == webAppItem.Key.Id,
                            webSiteGroups.TryGetValue(site, null))),
                        centralAdminWebApp.Id == webAppItem.Key.Id);
                }).ToList();

            return webApps;
        }

        /// <summary>
        /// Creates the site item and fills its webs only from the supplied web sites, so a site
        /// appears with just the requested webs, not all of its children.
        /// </summary>
        protected SiteAuditItem CreateSiteItem(Site site, bool isCentralAdministration, IEnumerable<WebSiteConfiguration> webSites)
        {
            var isCentralAdmin = isCentralAdministration;
            var siteItem = GetFactory().Create(site, isCentralAdmin, true);
            if (webSites != null)
            {
                siteItem.Webs.Assign(webSites.Select(webSite => GetFactory().Create(webSite, isCentralAdmin)));
            }
            return siteItem;
        }

        /// <summary>
        /// Returns only URLs that resolved; with no resolvable URLs the result is empty and the
        /// tree has no web applications.
        /// </summary>
        private IEnumerable<WebSiteConfiguration> GetWebSites(Guid farmId)
        {
            string currentUrl = null;
            var result = new List<WebSiteConfiguration>();
            foreach (var url in _webSitesToAudit)
            {
                currentUrl = url;
                ThrowIfCancellationRequested();
                var webSite = GetWebSiteByUrl(farmId, currentUrl);
                if (webSite == null)
                {
                    _log.Error(string.Format(CultureInfo.InvariantCulture, "Cannot get web site by url '{0}'", currentUrl));
                    LogUtils.LogEvent(GetLogWriter(), EventsHelper.CannotGetWebSiteByUrlEvent(currentUrl));
                    // A failed URL does not stop the loop; the remaining URLs are still tried.
                    continue;
                }
                result.Add(webSite);
            }
            return result;
        }

        /// <summary>
        /// Both fault types are logged through HandleException and end in null, which GetWebSites
        /// treats as a missing web site; any other exception propagates.
        /// </summary>
        private WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url)
        {
            try
            {
                return GetService().GetWebSiteByUrl(farmId, url);
            }
            catch (FaultException<FarmNotFoundException> exception)
            {
                HandleException(farmId, url, exception);
                return null;
            }
            catch (FaultException<ServerRuntimeException> exception)
            {
                HandleException(farmId, url, exception);
            }

            return null;
        }

        /// <summary>
        /// Returns true on the first matching filter: the web application URLs in any zone under a
        /// web application Web filter, or the site URLs in any zone under a site collection Web
        /// filter, a site collection Content filter, or a web site Content filter.
        /// </summary>
        private bool IsFilteredOut(WebApplication app, Site site)
        {
            var webAppUrls = GetWebAppUrlsForAllZones(app).ToList();
            var siteUrls = GetSiteUrlsForAllZones(app, site).ToList();
            var objectType = (SharePointAuditType.Web);

            if (IsFilteredAny(webAppUrls, SharePointObjectType.WebApplication, objectType))
                return true;

            if (IsFilteredAny(siteUrls, SharePointObjectType.SiteCollection, objectType))
            {
                return true;
            }

            if (IsFilteredAny(siteUrls, SharePointObjectType.SiteCollection, SharePointAuditType.Content))
            {
                return true;
            }

            if (IsFilteredAny(siteUrls, SharePointObjectType.WebSite, SharePointAuditType.Content))
            {
                return true;
            }

            return false;
        }

        private void HandleException(Guid farmId, string url, Exception ex)
        {
            _log.Error(string.Format(CultureInfo.InvariantCulture, "Unable to get website '{0}' for farm with id {1}", url, farmId), ex);
            LogUtils.LogEvent(GetLogWriter(), EventsHelper.GetWebSiteByUrlUnexpectedError(url, ex.Message));
        }

        /// <summary>
        /// Treats two sites as equal by Id; Equals accepts nulls, but GetHashCode throws on null.
        /// </summary>
        private sealed class SiteComparer : IEqualityComparer<Site>
        {
            public bool Equals(Site x, Site y)
            {
                if (x == null)
                    return y == null;
                if (y == null)
                    return false;
                return x.Id == y.Id;
            }

            public int GetHashCode(Site site)
            {
                if (site == null)
                    throw new ArgumentNullException(nameof(site));
                return site.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Same Id-based equality as SiteComparer, applied to web site configurations.
        /// </summary>
        private sealed class WebSiteComparer : IEqualityComparer<WebSiteConfiguration>
        {
            public bool Equals(WebSiteConfiguration x, WebSiteConfiguration y)
            {
                if (x == null)
                    return y == null;
                if (y == null)
                    return false;
                return x.Id == y.Id;
            }

            public int GetHashCode(WebSiteConfiguration webSite)
            {
                if (webSite == null)
                    throw new ArgumentNullException(nameof(webSite));
                return webSite.Id.GetHashCode();
            }
        }
    }
}
