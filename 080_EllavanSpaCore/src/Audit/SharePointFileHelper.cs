/*
 * Maps audit item types to display names, adds web application, site collection and object id
 * values to an audit change data source when a visibility mask check passes, and groups sites
 * under their parent web applications. The static helper keeps only a lookup table built once. The
 * object helper takes a log writer and a cancellation token at construction and uses both during
 * every grouping call. Sites whose parent cannot be fetched are logged to the class logger and to
 * the writer, then left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Properties;

#pragma warning disable CC0021 // Use nameof

namespace Ellavan.Spa.Core.Audit
{
    internal static class SharePointEventChangeHelper
    {
        /// <summary>
        /// Built once when the class is first used; Folder and ListItem both map to the item type
        /// name, so both read the same text.
        /// </summary>
        private static readonly IDictionary<AuditEventItemType, string> ObjectTypeMapping = CreateObjectTypeMapping();
        internal static string GetObjectType(AuditEventItemType value)
        {
            // Resources.SharePointObjectType is passed as the value to use for item types that
            // have no entry in the map.
            return ObjectTypeMapping.TryGetValue(value, Resources.SharePointObjectType);
        }

        internal static void AddCommonProperties(VisibilityMasks visibilityMask, AuditChangeHelper dataSource, SharePointAuditEvent evt)
        {
            // Both overloads write the same two URLs and differ only in the event type they read
            // them from; nothing is added when the mask check fails.
            if (EventExtensions.IsRequiredDatabaseProperty(visibilityMask))
            {
                dataSource.AddDatabaseProperty(CommonItems.WebApplication.DisplayName, evt.WebApplicationUrl);
                dataSource.AddDatabaseProperty(CommonItems.SiteCollection.DisplayName, evt.SiteUrl);
            }
        }

        internal static void AddCommonProperties(VisibilityMasks visibilityMask, AuditChangeHelper dataSource, Event evt)
        {
            if (EventExtensions.IsRequiredDatabaseProperty(visibilityMask))
            {
                dataSource.AddDatabaseProperty(CommonItems.WebApplication.DisplayName, evt.WebApplicationUrl);
                dataSource.AddDatabaseProperty(CommonItems.SiteCollection.DisplayName, evt.SiteUrl);
            }
        }

        internal static void AddObjectIdProperty(VisibilityMasks visibilityMask, AuditChangeHelper dataSource, Guid itemId)
        {
            if (EventExtensions.IsRequiredDatabaseProperty(visibilityMask))
            {
                // Written under the fixed key "ObjectId" as the Guid's default string form.
                dataSource.AddDatabaseProperty("ObjectId", itemId.ToString());
            }
        }

        internal static bool IsRequiredDatabaseProperty(VisibilityMasks visibilityMask)
        {
            // True when the NonReadOnlyPropertyVisible bit is set, whatever else the mask holds; a
            // mask of None gives false.
            return ((visibilityMask & VisibilityMasks.NonReadOnlyPropertyVisible) != VisibilityMasks.None);
        }

        internal static bool IsRequiredCommonProperty(VisibilityMasks visibilityMask)
        {
            // True when either bit is set; for example a mask with only DetailedReportVisible
            // gives true here but false from IsRequiredDatabaseProperty.
            return ((visibilityMask & (VisibilityMasks.DetailedReportVisible | VisibilityMasks.NonReadOnlyPropertyVisible)) != VisibilityMasks.None);
        }

        private static IDictionary<AuditEventItemType, string> CreateObjectTypeMapping()
        {
            return new Dictionary<AuditEventItemType, string>
            {
               { AuditEventItemType.Site, Resources.AuditObjectSiteTypeName },
               { AuditEventItemType.Web, Resources.AuditObjectWebTypeName },
               { AuditEventItemType.List, Resources.AuditObjectListTypeName },
               { AuditEventItemType.Document, Resources.AuditObjectDocumentTypeName },
               { AuditEventItemType.ListItem, Resources.AuditObjectItemTypeName },
               { AuditEventItemType.Folder, Resources.AuditObjectItemTypeName }
            };
        }
    }

    internal class SharePointObjectHelper
    {
        private static readonly global::Common.Logging.ILog m_logger = global::Common.Logging.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Receives an event for each site that cannot be resolved to a parent web application.
        /// </summary>
        private readonly IDataSetWriter<LogEventInfo> DataWriter;
        /// <summary>
        /// Checked once per site while grouping, so cancellation throws OperationCanceledException
        /// and the caller gets no partial result.
        /// </summary>
        private readonly CancellationToken CancellationToken;

        public SharePointObjectHelper(IDataSetWriter<LogEventInfo> dataSource, CancellationToken cancellationToken)
        {
            DataWriter = dataSource;
            CancellationToken = cancellationToken;
        }

        public IEnumerable<KeyValuePair<WebApplication, ICollection<Site>>> 
            GetParentWebApps(ISharePointDataService service, Guid farmId, IEnumerable<Site> sites)
        {
            // The condition accepts every pair, so each site whose parent is found is kept.
            return GetParentWebApps(service, farmId, sites, (webApp, site) => true);
        }

        public IEnumerable<KeyValuePair<WebApplication, ICollection<Site>>> 
            GetParentWebApps(ISharePointDataService service, Guid farmId, IEnumerable<Site> sites, 
                                Func<WebApplication, Site, bool> condition)
        {
            return GetParentWebApps(service, farmId, sites, condition, new WebAppsEqualityComparer());
        }

        public IEnumerable<KeyValuePair<WebApplication, ICollection<Site>>> 
            GetParentWebApps(ISharePointDataService service, Guid farmId, IEnumerable<Site> sites,
                                Func<WebApplication, Site, bool> condition, 
                                IEqualityComparer<WebApplication> webAppEqualityComparer)
        {
            // The comparer decides which web application objects count as one key, so separate
            // instances returned for the same application merge into one entry.
            var webApps = new Dictionary<WebApplication, ICollection<Site>>(webAppEqualityComparer);
            
            foreach (var site in sites)
            {
                CancellationToken.ThrowIfCancellationRequested();

                // One service call per site; a web application is fetched again for each of its
                // sites.
                var webApp = TryGetParentWebApplication(service, farmId, site);
                
                // Null comes either from a caught fault, already logged by
                // TryGetParentWebApplication, or from the service itself; this adds a message
                // naming the site URL.
                if (webApp == null)
                {
                    m_logger.Error(string.Format(CultureInfo.InvariantCulture, "Can't get webapp for site: {0}", site.Url));
                    LogUtils.LogEvent(DataWriter, EventsHelper.CannotGetParentWebApplicationEvent(site.Url));
                    continue;
                }

                // Sites rejected by the condition are dropped without logging, and a web
                // application whose sites are all rejected gets no entry.
                if (condition(webApp, site))
                {
                    // Example: sites A and B under web application Id X and a failing site C give
                    // one entry, X with [A, B], in site order.
                    if (!webApps.ContainsKey(webApp))
                    {
                        webApps.Add(webApp, new List<Site> {site});
                    }
                    else
                    {
                        webApps[webApp].Add(site);
                    }
                }
            }
            // Every service call has already run by the time the caller sees the result.
            return webApps;
        }

        public WebApplication TryGetParentWebApplication(ISharePointDataService service, Guid farmId, Site site)
        {
            try
            {
                // Only the two fault contracts below are caught; other exceptions, including other
                // faults and communication errors, reach the caller.
                return service.GetParentWebApplication(farmId, site.Id);
            }
            catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.FarmNotFoundException> e)
            {
                LogSiteError(farmId, site, e);
            }
            catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException> e)
            {
                LogSiteError(farmId, site, e);
            }

            return null;
        }
    
        private void LogSiteError(Guid farmId, Site site, Exception e)
        {
            // The class logger gets the site Id and farm Id, while the writer event carries the
            // site URL and the fault message.
            m_logger.Error(string.Format(CultureInfo.InvariantCulture, "Can't get parent web application for site: {0}; farmId: {1}", site.Id, farmId), e);
            LogUtils.LogEvent(DataWriter, EventsHelper.GetParentWebApplicationUnexpectedError(site.Url, e.Message));
        }

        /// <summary>
        /// Equality and hashing use only Id, so two instances with the same Id count as one web
        /// application even if other fields differ.
        /// </summary>
        private sealed class WebAppsEqualityComparer : IEqualityComparer<WebApplication>
        {
            public bool Equals(WebApplication x, WebApplication y)
            {
                if (x == null && y == null) return true;
                if (x == null || y == null) return false;

                return x.Id == y.Id;
            }

            public int GetHashCode(WebApplication x)
            {
                // Throws for null; null web applications are skipped before insertion, so grouping
                // never hashes one.
                if (x == null) throw new ArgumentNullException(nameof(x));
                return x.Id.GetHashCode();
            }
        }
    }
}
