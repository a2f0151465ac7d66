/*
 * Decides whether two audit configurations describe the same monitored farm tree by walking it
 * from the top down: farm, web applications, sites, webs, lists and list items. At each level it
 * compares the Id and that level's own settings. It then compares the children, in order, with the
 * comparer for the next level down, so the same children in a different order count as a
 * difference. Operation collections are compared as sets of operation values, which ignores their
 * order, repeats and filters. Every nested comparer hashes by Id alone, which stays consistent
 * with its Equals because equal items share an Id.
 */
using System;
using Ellavan.Spa.Services.Interfaces;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using System.Linq;

namespace Ellavan.Spa.Services.SpaService
{
    static class AuditConfigurationComparer
    {
        /// <summary>
        /// Only the farm under MonitoredConfiguration takes part in the comparison, and both
        /// arguments must be non-null because their properties are read directly.
        /// </summary>
        public static bool IsEquals(AuditConfiguration left, AuditConfiguration right)
        {
            return IsEquals(left.MonitoredConfiguration, right.MonitoredConfiguration);
        }

        private static bool IsEquals(MonitoredConfiguration left, MonitoredConfiguration right)
        {
            return IsEquals(left.Farm, right.Farm);
        }

        /// <summary>
        /// Builds a set from left's Operation values and checks it against right's operations, so
        /// order and repeats don't matter: {Add, Delete, Add} equals {Delete, Add}.
        /// TOperationFilter values never take part in the comparison.
        /// </summary>
        private static bool IsEquals<TAuditOperation, TOperationFilter>(
            IEnumerable<AuditOperationModel<TAuditOperation, TOperationFilter>> left,
            IEnumerable<AuditOperationModel<TAuditOperation, TOperationFilter>> right)
            where TAuditOperation : struct, IComparable
            where TOperationFilter : IConvertible
        {
            return new HashSet<TAuditOperation>(left.Select(auditItem => auditItem.Operation))
                .SetEquals(right.Select(auditItem => auditItem.Operation));
        }

        private static bool IsEquals(FarmAuditItem left, FarmAuditItem right)
        {
            // Two null farms are equal, while a single null makes the farms differ.
            if (left == null || right == null)
            {
                return left == right;
            }

            // SequenceEqual needs the same count and order of web applications, so the same
            // applications listed in a different order give false.
            return
                    left.Id.Equals(right.Id) &&
                    left.WebApps.SequenceEqual(right.WebApps, new WebAppAuditItemComparer());
        }

        private sealed class WebAppAuditItemComparer : IEqualityComparer<WebAppAuditItem>
        {
            public bool Equals(WebAppAuditItem left, WebAppAuditItem right)
            {
                // Reference-equal items, including two nulls, return true before any property is
                // read.
                if (left == right) return true;
                if (left == null || right == null) return false;
                return left.Id.Equals(right.Id) &&
                        left.Sites.SequenceEqual(right.Sites, new SiteAuditItemComparer());
            }

            public int GetHashCode(WebAppAuditItem item)
            {
                return item.Id.GetHashCode();
            }
        }

        private sealed class SiteAuditItemComparer : IEqualityComparer<SiteAuditItem>
        {
            public bool Equals(SiteAuditItem left, SiteAuditItem right)
            {
                if (left == right) return true;
                if (left == null || right == null) return false;
                // Scalar settings and operation sets are checked first, and because &&
                // short-circuits, the children are only walked when all of them match.
                if (left.Id.Equals(right.Id) &&
                        left.AuditLogTrimmingRetention == right.AuditLogTrimmingRetention &&
                        left.Security.Equals(right.Security) &&

                        IsEquals(left.SiteAuditOperations, right.SiteAuditOperations) &&
                        IsEquals(left.WebAuditOperations, right.WebAuditOperations) &&
                        IsEquals(left.ListAuditOperations, right.ListAuditOperations) &&
                        IsEquals(left.ItemAuditOperations, right.ItemAuditOperations))
                {

                    // The webs are compared in order, and each pair recurses down through its
                    // lists and list items.
                    return left.Webs.SequenceEqual(right.Webs, new WebAuditItemComparer());
                }
                return false;
            }

            public int GetHashCode(SiteAuditItem item)
            {
                return item.Id.GetHashCode();
            }
        }

        private sealed class WebAuditItemComparer : IEqualityComparer<WebAuditItem>
        {
            public bool Equals(WebAuditItem left, WebAuditItem right)
            {
                if (left == right) return true;
                if (left == null || right == null) return false;
                // Checked like a site, except that AuditView takes the place of log trimming
                // retention and there is no site-level operation set.
                if (left.Id.Equals(right.Id) &&
                        left.Security.Equals(right.Security) &&
                        left.AuditView.Equals(right.AuditView) &&

                        IsEquals(left.WebAuditOperations, right.WebAuditOperations) &&
                        IsEquals(left.ListAuditOperations, right.ListAuditOperations) &&
                        IsEquals(left.ItemAuditOperations, right.ItemAuditOperations))
                {

                    return left.Lists.SequenceEqual(right.Lists, new ListAuditItemComparer());
                }
                return false;
            }

            public int GetHashCode(WebAuditItem item)
            {
                return item.Id.GetHashCode();
            }
        }

        private sealed class ListAuditItemComparer : IEqualityComparer<ListAuditItem>
        {
            public bool Equals(ListAuditItem left, ListAuditItem right)
            {
                if (left == right) return true;
                if (left == null || right == null) return false;
                // A list carries only list and item operation sets in addition to its Id and
                // Security.
                if (left.Id.Equals(right.Id) &&
                        left.Security.Equals(right.Security) &&
                        IsEquals(left.ListAuditOperations, right.ListAuditOperations) &&
                        IsEquals(left.ItemAuditOperations, right.ItemAuditOperations))
                {

                    return left.ListItems.SequenceEqual(right.ListItems, new ListItemAuditItemComparer());
                }
                return false;
            }

            public int GetHashCode(ListAuditItem item)
            {
                return item.Id.GetHashCode();
            }
        }

        private sealed class ListItemAuditItemComparer : IEqualityComparer<ListItemAuditItem>
        {
            public bool Equals(ListItemAuditItem left, ListItemAuditItem right)
            {
                if (left == right) return true;
                if (left == null || right == null) return false;
                // List items are the leaf level and have no children, so once Id and Security
                // match, the item-operation set alone decides.
                if (left.Id.Equals(right.Id) &&
                        left.Security.Equals(right.Security))
                {

                    return IsEquals(left.ItemAuditOperations, right.ItemAuditOperations);
                }
                return false;
            }

            public int GetHashCode(ListItemAuditItem item)
            {
                return item.Id.GetHashCode();
            }
        }

    }
}
