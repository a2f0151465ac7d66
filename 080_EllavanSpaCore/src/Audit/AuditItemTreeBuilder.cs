/*
 * Builds a tree of audit items for a farm, with the farm at the root, a snapshot item and web
 * application items, each holding its site collections. Data comes from the SharePoint data
 * service and becomes items through the audit item factory. Subclasses decide which web
 * applications go into the tree by overriding GetWebAppItems, and they use the protected helpers
 * to fetch sites and drop those that match the exclusion rules. Service faults are written both to
 * the class logger and, as events, to the log writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;

using Common.Logging;

using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;
using ServerRuntimeException = EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException;

namespace Ellavan.Spa.Core.Audit {
    public abstract class AuditItemTreeBuilder {
        private readonly ISharePointDataService service;
        private readonly IAuditItemFactory factory;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Exclusion rules, read only by IsFiltered; a site is left out when any of its URLs
        /// matches a rule.
        /// </summary>
        private readonly HashSet<CustomAuditItem> excludeItems = new HashSet<CustomAuditItem>();

        protected AuditItemTreeBuilder(
            ISharePointDataService service,
            IAuditItemFactory factory,
            IEnumerable<CustomAuditItem> excludeItems,
            IDataSetWriter<LogEventInfo> logWriter,
            CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException("service");
            if (factory == null) throw new ArgumentNullException("factory");
            if (logWriter == null) throw new ArgumentNullException("logWriter");

            this.service = service;
            this.factory = factory;
            this.logWriter = logWriter;
            // The caller's exclusion rules are copied into the set here, so filtering does not
            // depend on the caller's collection after construction.
            this.excludeItems.Assign(excludeItems);
            this.cancellationToken = cancellationToken;
        }

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        protected abstract IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId);

        /// <summary>
        /// The farm item must be built first, because its Id is passed to GetWebAppItems to choose
        /// the web applications.
        /// </summary>
        public FarmAuditItem Build() {
            log.Info("Starting to build Audit items tree");

            var farmItem = this.GetFarmItem();
            farmItem.Snapshot = this.GetSnapshotItem();
           
            foreach (var webAppItem in this.GetWebAppItems(farmItem.Id)) { farmItem.WebApps.Add(webAppItem); }

            return farmItem;
        }

        /// <summary>
        /// Gets farm audit item
        /// </summary>
        protected FarmAuditItem GetFarmItem() {
            var fi = this.service.GetFarm();
            return factory.Create(fi);
        }

        /// <summary>
        /// Creates audit item for audit snapshot
        /// </summary>
        protected SnapshotAuditItem GetSnapshotItem() {
            var snapshot = factory.Create();
            // Every tree carries an enabled snapshot item.
            snapshot.Enabled = true;
            return snapshot;
        }

        #region Central administration

        /// <summary>
        /// Any of the caught faults, and also a null result from the service, ends in an
        /// InvalidOperationException, so callers never receive null. Faults not listed here
        /// propagate unchanged.
        /// </summary>
        protected WebApplication GetCentralAdminWebApp(Guid farmId) {
            WebApplication centralAdminWebApp = null;
            try {
                centralAdminWebApp = this.service.GetCentralAdminWebApp(farmId);
            } catch (FaultException<FarmNotFoundException> exFarmNotFound) {
                LogCannotGetCentralAdmin(farmId, exFarmNotFound);
            } catch (FaultException<ServerRuntimeException> ex) {
                LogCannotGetCentralAdmin(farmId, ex);
            }

            if (centralAdminWebApp == null) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Can not find central administration web app inside farm '{0}'", farmId));
            }
            return centralAdminWebApp;
        }

        #endregion

        #region Sites

        protected IEnumerable<Site> GetSites(WebApplication webApp, bool isCentralAdministration) {
            return this.GetSites(webApp, isCentralAdministration, SharePointAuditType.ItemLevel);
        }
        
        protected IEnumerable<Site> GetSites(
            WebApplication webApp,
            bool isCentralAdministration,
            SharePointAuditType omitAuditType) {

            if (webApp == null) throw new ArgumentNullException("webApp");

            var sites = this.GetSites(webApp.Id);

            // A null from the fetch (a logged fault) becomes an empty list, so callers get no
            // sites instead of an exception. The Where is deferred, so the filter runs only when
            // the result is enumerated.
            return sites == null
                ? new List<Site>()
                : sites.Where(x =>
                    isCentralAdministration ||
                    !this.IsFilteredAny(
                        GetSiteUrlsForAllZones(webApp, x),
                        SharePointObjectType.WebSite,
                        omitAuditType));
        }

        /// <summary>
        /// Returns null only after logging one of the three listed faults; any other exception
        /// reaches the caller.
        /// </summary>
        private IEnumerable<Site> GetSites(Guid webAppId) {
            try {
                return this.service.GetSites(webAppId);
            } catch (FaultException<FarmNotFoundException> exFarmNotFound) {
                LirSiteCollections(webAppId, exFarmNotFound);
            } catch (FaultException<WebApplicationNotFoundException> exWebAppNotFound) {
                LirSiteCollections(webAppId, exWebAppNotFound);
            } catch (FaultException<ServerRuntimeException> exServerRuntime) {
                LirSiteCollections(webAppId, exServerRuntime);
            }
            return null;
        }

        protected virtual IEnumerable<SiteAuditItem> GetSiteItems(WebApplication webApp, bool isCentralAdministration) {
            var sites = this.GetSites(webApp, isCentralAdministration);

            // Lazy projection: factory calls happen when the caller enumerates the sequence, not
            // here.
            return sites.Select(x => this.factory.Create(x, isCentralAdministration, true));
        }

        #endregion

        #region Web Application

        protected WebAppAuditItem CreateWebAppItem(WebApplication webApp, IEnumerable<SiteAuditItem> sites, bool isCentralAdministration) {
            var webAppItem = this.factory.Create(webApp);
            webAppItem.IsCentralAdministration = isCentralAdministration;
            webAppItem.Sites.Assign(sites);

            return webAppItem;
        }

        #endregion

        protected ISharePointDataService GetService() {
            return this.service;
        }

        protected IAuditItemFactory GetFactory() {
            return this.factory;
        }

        protected void ThrowIfCancellationRequested() {
            this.cancellationToken.ThrowIfCancellationRequested();
        }

        #region Filters
        
        /// <summary>
        /// Uses ItemLevel as the audit type.
        /// </summary>
        protected bool IsFilteredAny(
            IEnumerable<string> urls,
            SharePointObjectType objectType) {
            return this.IsFilteredAny(
                urls,
                objectType,
                SharePointAuditType.ItemLevel);
        }

        protected bool IsFilteredAny(
            IEnumerable<string> urls,
            SharePointObjectType objectType,
            SharePointAuditType auditType) {

            // An empty URL sequence gives false.
            return urls.Any(x =>
                this.IsFiltered(
                    x,
                    objectType,
                    auditType
                )
            );
        }

        protected bool IsFiltered(
            string url,
            SharePointObjectType objectType,
            SharePointAuditType auditType) {

            // A null or empty URL is never treated as excluded.
            if (String.IsNullOrEmpty(url)) { return false; }

            // A rule applies only when its object type is equal and its AuditType contains every
            // flag in auditType. If auditType is zero, the flag test passes for any rule, so only
            // the type and the wildcard decide.
            return excludeItems.Any(x =>
                x.ObjectType == objectType &&
                (x.AuditType & auditType) == auditType &&
                IsMatchWildcard(x.Url, url)
            );
        }

        #endregion

        #region LogEvent

        protected IDataSetWriter<LogEventInfo> GetLogWriter() {
            return this.logWriter;
        }

        #endregion

        #region static helper methods

        /// <summary>
        /// Matching is left to UrlUtils; a debug line is written only on a match.
        /// </summary>
        protected static bool IsMatchWildcard(string wildcard, string str) {
            var matched = UrlUtils.IsMatchWildcard(wildcard, str);
            if (matched) {
                log.DebugFormat(CultureInfo.InvariantCulture, "String {0} is matched by filter {1}", str, wildcard);
            }
            return matched;
        }

        /// <summary>
        /// Alternate and public URLs are merged, and ToHashSet removes duplicates, so a URL listed
        /// in both is returned once.
        /// </summary>
        protected static IEnumerable<String> GetWebAppUrlsForAllZones(WebApplication webApp) {
            if (webApp == null) {
                throw new ArgumentNullException("webApp");
            }

            var result = new List<String>();

            result.AddRange(webApp.AlternateUrls.Select(x => x.Url));
            result.AddRange(webApp.PublicUrls.Select(x => x.Url));

            return result.ToHashSet();
        }

        protected static IEnumerable<String> GetSiteUrlsForAllZones(WebApplication webApp, Site site) {
            var webAppUrls = GetWebAppUrlsForAllZones(webApp);

            log.Debug("Site (url=" + site.RelativeUrl + "), urls to check=[" + string.Join(", ", webAppUrls.ToArray()) + "]");

            Uri fullSiteUri = null;
            return webAppUrls
                .Select(x => {
                    var webAppUri = new Uri(x);
                    var siteRelativeUri = new Uri(site.RelativeUrl, UriKind.Relative);

                    if (!Uri.TryCreate(webAppUri, siteRelativeUri, out fullSiteUri)) {
                        return null;
                    }
                    return fullSiteUri.AbsoluteUri;
                })
                .Where(x => x != null);
        }

        #endregion

        #region Logging

        /// <summary>
        /// Writes the fault both to the class logger with the exception and to the log writer as a
        /// site collections error event.
        /// </summary>
        private void LirSiteCollections(Guid webAppId, Exception ex) {
            log.Error(string.Format(CultureInfo.InvariantCulture, "Cannot get site collections of web application with id='{0}'", webAppId), ex);
            LogUtils.LogEvent(this.logWriter, Logging.EventsHelper.GetSiteCollectionsUnexpectedError(webAppId, ex.Message));
        }

        /// <summary>
        /// Same two-way logging as above, but the event holds only the exception message.
        /// </summary>
        private void LogCannotGetCentralAdmin(Guid farmId, Exception ex) {
            log.Error(string.Format(CultureInfo.InvariantCulture, "Can not get central administration for farm with id='{0}'", farmId), ex);
            LogUtils.LogEvent(this.logWriter, Logging.EventsHelper.CannotGetCentralAdministrationEvent(ex.Message));
        }
        #endregion
       
    }
}
