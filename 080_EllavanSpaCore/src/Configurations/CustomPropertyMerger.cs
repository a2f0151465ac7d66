/*
 * Merges audit-item state from a source item into a destination item. Each overload returns true
 * whether or not anything changed. For monitored items, the destination's operations are cleared
 * unless the destination is Enabled, and the source state replaces the destination state unless
 * the source is Unset. The site overload also copies last-event timestamps, depending on the
 * destination's security mode, audited webs and operations.
 */
using System.Linq;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class CustomPropertyMerger : IAuditItemPropertyMerger
    {
        /// <summary>
        /// Acts only when both items are MonitoredAuditItem; for any other pairing it does nothing.
        /// </summary>
        public bool Merge(AuditItem source, AuditItem dest)
        {
            var destSiteItem = dest as MonitoredAuditItem;
            var sourceSiteItem = source as MonitoredAuditItem;

            if (destSiteItem != null && sourceSiteItem != null)
            {
                if (destSiteItem.Status.State != AuditItemState.Enabled)
                {
                    destSiteItem.ClearMonitoredOperations();
                }

                if (sourceSiteItem.Status.State != AuditItemState.Unset)
                {
                    destSiteItem.Status.State = sourceSiteItem.Status.State;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies only the central-administration flag.
        /// </summary>
        public bool Merge(WebAppAuditItem source, WebAppAuditItem dest)
        {
            dest.IsCentralAdministration = source.IsCentralAdministration;
            return true;
        }

        public bool Merge(SiteAuditItem source, SiteAuditItem dest,bool isCentralAdministration)
        {
            var destSiteItem = dest as SiteAuditItem;
            var sourceSiteItem = source as SiteAuditItem;

            if (sourceSiteItem != null && destSiteItem != null)
            {
                // These are read before the clearing and state change below, so the timestamp
                // decisions use the destination as it was on entry.
                var security = GetSecurityOptions(destSiteItem);
                var hasOperations = HasOperations(destSiteItem);
                var hasAuditedWeb = HasAuditedWeb(destSiteItem);

                if (destSiteItem.Status.State != AuditItemState.Enabled)
                {
                    destSiteItem.ClearMonitoredOperations();
                }

                if (sourceSiteItem.Status.State != AuditItemState.Unset)
                {
                    destSiteItem.Status.State = sourceSiteItem.Status.State;
                }

                // GetSecurityOptions returns null for non-SharePoint items, and null never equals
                // PermissionsOnly, so such items keep their own security time.
                if (security == SecurityOperations.PermissionsOnly)
                {
                    MergeSecurityEventDate(source, dest);
                }

                // The view time is copied only when no web of the destination has view auditing.
                if (!hasAuditedWeb)
                {
                    MergeViewEventDateDate(source, dest);
                }

                // The last audit time is copied only when the destination has no operations at any
                // of the four levels and is not central administration.
                if (!hasOperations && !isCentralAdministration)
                {
                    MergeLastAuditEventDate(source, dest);
                }
            }

            return true;
        }

        private static void MergeSecurityEventDate(SiteAuditItem source, SiteAuditItem dest)
        {
            if (source != null && dest != null)
            {
                dest.LastSecurityEventTime = source.LastSecurityEventTime;
            }
        }

        private static void MergeLastAuditEventDate(SiteAuditItem source, SiteAuditItem dest)
        {
            if (source != null && dest != null)
            {
                dest.LastAuditEventTime = source.LastAuditEventTime;
            }
        }

        private static void MergeViewEventDateDate(SiteAuditItem source, SiteAuditItem dest)
        {
            if (source != null && dest != null)
            {
                dest.LastViewEventTime = source.LastViewEventTime;
            }
        }

        private static SecurityOperations? GetSecurityOptions(AuditItem item)
        {
            var spItem = item as SharePointAuditItem;

            if (spItem == null)
            {
                return null;
            }

            return spItem.Security;
        }

        private static bool HasAuditedWeb(AuditItem item)
        {
            var siteItem = item as SiteAuditItem;

            if (siteItem == null)
            {
                return false;
            }

            return siteItem.Webs.Any(x => x.ViewIsAudited());
        }

        /// <summary>
        /// True when any of the site, web, list or item operation sets has an entry. Non-site items
        /// give false.
        /// </summary>
        private static bool HasOperations(AuditItem item)
        {
            var siteItem = item as SiteAuditItem;
            if (siteItem == null)
            {
                return false;
            }
            return siteItem.SiteAuditOperations.Any() || siteItem.WebAuditOperations.Any() || siteItem.ListAuditOperations.Any() || siteItem.ItemAuditOperations.Any();
        }
    }
}
