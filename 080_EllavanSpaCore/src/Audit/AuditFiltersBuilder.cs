/*
 * Builds per-site audit event filters (security, view and plain audit) from a farm audit tree,
 * bounded by a fixed end time. BuildFilters walks every web app and site. It asks a predicate
 * whether a site needs a query, then asks a factory to turn each passing site into a filter keyed
 * by site id and web app id. The predicates compare a site's last recorded event time with the
 * builder's UTC end time. The Create factories share SetCommonFilterProperties for range and row
 * limit. The view factory also expands audited webs into their descendants through a SharePoint
 * data service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public partial class AuditFiltersBuilder
    {
        private readonly DateTime _endTime;
        private readonly uint _rowLimit;

        public AuditFiltersBuilder(DateTime endTime, uint rowLimit)
        {
            // ToUniversalTime converts a Local or Unspecified value and leaves a Utc value
            // unchanged, so every predicate compares against a UTC instant.
            _endTime = endTime.ToUniversalTime();
            _rowLimit = rowLimit;
        }

        private static readonly global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns an empty set for a null farm. Results go into a HashSet, so a filter equal to
        /// one already added, by TFilter's own equality, is dropped.
        /// </summary>
        private static HashSet<TFilter> BuildFilters<TFilter>(FarmAuditItem farmAuditItem,
            Func<SiteAuditItem, WebAppAuditItem, bool> siteWebappFilter,
            Func<SiteAuditItem, Guid, TFilter> func)
        {
            WebAppAuditItem webApp;
            var filters = new HashSet<TFilter>();
            if (farmAuditItem == null) return filters;

            foreach (var webAuditItem in farmAuditItem.WebApps)
            {
                webApp = webAuditItem;
                foreach (var site in webApp.Sites)
                {
                    // A site that fails the predicate is only logged at debug level, and no filter
                    // is built for it.
                    if (!siteWebappFilter(site, webApp))
                    {
                        _log.DebugFormat(CultureInfo.InvariantCulture, "SiteManager does not need to be updated for {0}", site.Id.ToString());
                        continue;
                    }
                    var filter = func(site, webApp.Id);
                    filters.Add(filter);

                }
            }
            return filters;

        }

        /// <summary>
        /// The web app argument is unused. A site qualifies only when security is audited and the
        /// comparison is strict: with the last security event at 10:00 and the end time at 12:00 it
        /// is included, but a last event at exactly 12:00 excludes it.
        /// </summary>
        private bool SecurityFilterPredicate(SiteAuditItem x, WebAppAuditItem y)
        {

            var securityIsAudited = x.SecurityIsAudited();
            if (securityIsAudited)
            {
                return x.LastSecurityEventTime < _endTime;
            }
            return false;

        }
        /// <summary>
        /// Central administration sites skip the operations check. Unlike the other checks, this
        /// one compares LastAuditEventTime, not LastViewEventTime.
        /// </summary>
        private bool ViewFilterPredicate(SiteAuditItem x, WebAppAuditItem y)
        {
            if (y.IsCentralAdministration || IsViewFilterForAllObjectIsAudit(x))
                return x.LastAuditEventTime < _endTime;

            return false;
        }

        /// <summary>
        /// True when at least one web of the site has view auditing and the site's last view event
        /// is strictly before the end time.
        /// </summary>
        private bool IsViewFilterAnyChildObjectIsAudit(SiteAuditItem x, WebAppAuditItem y)
        {
            return x.Webs.Any(f=>f.ViewIsAudited()) &&
                   x.LastViewEventTime < _endTime;
        }

        /// <summary>
        /// Returns true only when the state is None and at least one of the four operation
        /// collections is non-empty.
        /// </summary>
        private static bool IsViewFilterForAllObjectIsAudit(SiteAuditItem x)
        {
            if (x == null) throw new ArgumentNullException(nameof(x));
            if (x.Status.State == AuditItemState.None)
            {
                return x.SiteAuditOperations.Any() ||
                       x.WebAuditOperations.Any() ||
                       x.ListAuditOperations.Any() ||
                       x.ItemAuditOperations.Any();
            }
            return false;
        }

        /// <summary>
        /// An equal start and end is allowed; only an end earlier than the start throws. The filter
        /// is limited to the eleven security event types listed below.
        /// </summary>
        private static SecurityEventFilter CreateSecurityFilter(SiteAuditItem siteAuditItem, Guid webAppId, DateTime startTime, DateTime endTime, uint rowLimit, HashSet<OmitRule> excludedOmits)
        {
            if (endTime < startTime)
                throw new ArgumentException("End range should be greater than start range");

            var filter = new SecurityEventFilter(new SiteKey(siteAuditItem.Id, webAppId))
            {
                EventTypes = {
                    SecurityEventType.Add,
                    SecurityEventType.Edit,
                    SecurityEventType.PermissionsEdit,
                    SecurityEventType.Remove,
                    SecurityEventType.RoleBindingEdit,
                    SecurityEventType.RoleDefinitionEdit,
                    SecurityEventType.SecurityGroupEdit,
                    SecurityEventType.SiteCollectionAdminEdit,
                    SecurityEventType.UserAdded,
                    SecurityEventType.UserDeleted,
                    SecurityEventType.UserManagementSettingsEdit
                }
            };

            SetCommonFilterProperties(filter, startTime, endTime, rowLimit);
             (filter.AuditEventExcludeFilter.ExcludedOmits).Assign(excludedOmits);
            return filter;
        }

        private static ViewEventFilter CreateViewFilter(SiteAuditItem siteAuditItem, Guid webAppId, DateTime startTime, DateTime endTime, uint rowLimit, HashSet<string> excludedLocations
            , HashSet<OmitRule> excludedOmits, ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> sp)
        {
            if (endTime < startTime)
                throw new ArgumentException("End range should be greater than start range");

            var siteKey = new SiteKey(siteAuditItem.Id, webAppId);
            var filter = new ViewEventFilter(siteKey);
            SetCommonFilterProperties(filter, startTime, endTime, rowLimit);

            // The list is materialized because it is enumerated several times below.
            var enabledWebs = siteAuditItem.Webs.Where(f=>f.ViewIsAudited()).ToList();
            filter.WebSiteKeys.Assign(
                enabledWebs.Select(x => new WebSiteKey(x.Id, siteKey)));

            // Descendants are looked up only when no enabled web carries the all-webs placeholder
            // id and at least one enabled web audits its child objects.
            if (enabledWebs.All(f => f.Id != WebSiteConfiguration.AllWebSiteFakeElementId) &&
            enabledWebs.Any(f 
                => f.ViewIsChildObjectsAudited()))
            {
                // The resource wrapper is disposed when the block ends, including when
                // GetAllWebSites throws.
                using (var resourceService = sp.Create())
                {
                    var dbwebs = resourceService.Get().GetAllWebSites(siteKey);
                    // Only the ids of webs that audit child objects seed the descendant search,
                    // and the found descendants are appended after the directly enabled webs.
                    var childWebIds = GetChildWebIds(
                        enabledWebs.Where(f =>
                              f.ViewIsChildObjectsAudited())
                            .Select(f => f.Id).ToHashSet(), dbwebs);

                    filter.WebSiteKeys.AddRange(childWebIds.Select(f=>new WebSiteKey(f, siteKey)));
                }
            }

            filter.ViewEventExcludeFilter.ExcludeLocations.Assign(excludedLocations);
             (filter.AuditEventExcludeFilter.ExcludedOmits).Assign(excludedOmits);

            return filter;
        }

        /// <summary>
        /// Opens a scoped data service just long enough to read the id of the central
        /// administration web app for the given site.
        /// </summary>
        private static Guid GetCentralWebAppId(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> sp, Guid siteId)
        {
            Guid result;
            using (var resourceService = sp.Create())
            {
                var webAppId = resourceService.Get().GetCentralAdminWebApp(siteId).Id;
                result = webAppId;
            }
            return result;
        }



        /// <summary>
        /// The result holds descendants only. For example, with A as the parent of B and B as the
        /// parent of C, parents {A} yield {B, C}, and A is absent unless it is itself some web's
        /// child.
        /// </summary>
        private static HashSet<Guid> GetChildWebIds(IEnumerable<Guid> parentWebIds, IEnumerable<WebSiteConfiguration> webSiteConfigurations)
        {
            // Grouping by ParentWebId gives one entry per parent, so ToDictionary cannot hit a
            // duplicate key.
            var childWebBuilderDictionary = webSiteConfigurations.GroupBy(e => e.ParentWebId)
                .ToDictionary(g => g.Key, g => g.Select(x => x));

            var result = new HashSet<Guid>();
            GetChildrenWebIdsRecursive(parentWebIds, childWebBuilderDictionary, result);

            return result;
        }

        private static void GetChildrenWebIdsRecursive(IEnumerable<Guid> parentWebIds,
            IDictionary<Guid, IEnumerable<WebSiteConfiguration>> childWebBuilderDictionary, HashSet<Guid> filteredWebIds)
        {
            foreach (var parentWebId in parentWebIds)
            {

                IEnumerable<WebSiteConfiguration> childWebs = null;
                if (childWebBuilderDictionary.TryGetValue(parentWebId, out childWebs))
                {
                    // Skipping ids already collected stops the recursion from revisiting webs,
                    // even if the parent links form a cycle. ToList finishes reading before the
                    // set is modified.
                    var childWebIds = childWebs.Where(f => !filteredWebIds.Contains(f.Id)).Select(f => f.Id).ToList();
                    filteredWebIds.AddRange(childWebIds);
                    GetChildrenWebIdsRecursive(childWebIds, childWebBuilderDictionary, filteredWebIds);
                }
            }
        }

        /// <summary>
        /// Builds a plain audit filter with no event-type restriction, validating the range the
        /// same way the other factories do.
        /// </summary>
        private static AuditEventFilter CreateCommonFilter(AuditItem siteItem, Guid webAppId, DateTime startTime, DateTime endTime, uint rowLimit, HashSet<OmitRule> excludedOmits)
        {
            if (endTime < startTime)
                throw new ArgumentException("End range should be greater than start range");

            var filter = new AuditEventFilter(new SiteKey(siteItem.Id, webAppId));
            SetCommonFilterProperties(filter, startTime, endTime, rowLimit);

            filter.AuditEventExcludeFilter.ExcludedOmits.Assign(excludedOmits);

            return filter;
        }

        /// <summary>
        /// No validation happens here, so each caller checks that the start is not after the end
        /// before calling.
        /// </summary>
        private static void SetCommonFilterProperties(AuditEventFilter filter, DateTime startTime, DateTime endTime,
            uint rowLimit)
        {
            filter.StartRange = startTime;
            filter.EndRange = endTime;
            filter.RowLimit = rowLimit;
        }


    }
}
