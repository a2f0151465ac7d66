/*
 * Merges audit settings from a source configuration into a destination one level at a time: site,
 * then web, then list, then item. Each level passes its child collections to MergeSet with a
 * matching callback, and that callback recurses into the next level down. Callbacks act only on
 * pairs that the supplied comparer reports as equal. For those pairs, nullable settings are
 * combined or overridden and operation collections are appended.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal class AuditConfigurationMerger
    {
        public void Merge(AuditConfiguration source, AuditConfiguration dest)
        {
            source.SiteConfigurations.MergeSet(dest.SiteConfigurations, 
                GetCopyStrategy<SiteAuditConfiguration>(), 
                MergeSiteConfiguration);
        }

        /// <summary>
        /// Every level passes the same kind of delegate, CreateStrategy.CreateNoCopy for that
        /// element type, as the copy argument to MergeSet.
        /// </summary>
        static Func<T, T> GetCopyStrategy<T>()
        {
            return CreateStrategy.CreateNoCopy<T>;
        }

        void MergeSiteConfiguration(SiteAuditConfiguration source, SiteAuditConfiguration dest, IEqualityComparer<SiteAuditConfiguration> destComparer)
        {
            // The guard makes the callback do nothing for pairs the destination comparer treats as
            // different, so unrelated sites never exchange settings.
            if (!destComparer.Equals(source, dest))
            {
                return;
            }

            if (source.SecurityOperations != null)
            {
                // Values are bitwise OR-ed, for example 0b01 | 0b10 gives 0b11. An empty
                // destination takes the source value, and a null source leaves the destination
                // untouched.
                dest.SecurityOperations = (dest.SecurityOperations == null)
                    ? source.SecurityOperations.Value
                    : dest.SecurityOperations.Value | source.SecurityOperations.Value;
            }

            if (source.AuditLogTrimmingRetention != null)
            {
                // Retention is replaced rather than combined, so the last source that has a value
                // wins.
                dest.AuditLogTrimmingRetention = source.AuditLogTrimmingRetention;
            }

            dest.SiteOperations.AddRange(source.SiteOperations);
            dest.WebOperations.AddRange(source.WebOperations);
            dest.ListOperations.AddRange(source.ListOperations);
            dest.ItemOperations.AddRange(source.ItemOperations);

            source.WebConfigurations.MergeSet(dest.WebConfigurations, 
                GetCopyStrategy<WebAuditConfiguration>(), 
                MergeWebConfiguration);
        }

        void MergeWebConfiguration(WebAuditConfiguration source, WebAuditConfiguration dest, IEqualityComparer<WebAuditConfiguration> destComparer)
        {
            if (!destComparer.Equals(source, dest))
            {
                return;
            }

            if (source.AuditView != null)
            {
                // A true value on either side gives true, and a null source keeps whatever the
                // destination already had.
                dest.AuditView = (dest.AuditView == null)
                    ? source.AuditView
                    : (dest.AuditView.Value || source.AuditView.Value);
            }

            dest.WebOperations.AddRange(source.WebOperations);
            dest.ListOperations.AddRange(source.ListOperations);
            dest.ItemOperations.AddRange(source.ItemOperations);

            source.ListConfigurations.MergeSet(dest.ListConfigurations, 
                GetCopyStrategy<ListAuditConfiguration>(), 
                MergeListConfiguration);
        }

        void MergeListConfiguration(ListAuditConfiguration source, ListAuditConfiguration dest, IEqualityComparer<ListAuditConfiguration> destComparer)
        {
            if (!destComparer.Equals(source, dest))
            {
                return;
            }

            dest.ListOperations.AddRange(source.ListOperations);
            dest.ItemOperations.AddRange(source.ItemOperations);

            // Items are the deepest level, and their callback only appends item operations.
            source.ItemConfigurations.MergeSet(dest.ItemConfigurations, 
                GetCopyStrategy<ItemAuditConfiguration>(), 
                MergeListItemConfiguration);
        }

        void MergeListItemConfiguration(ItemAuditConfiguration source, ItemAuditConfiguration dest, IEqualityComparer<ItemAuditConfiguration> destComparer)
        {
            if (!destComparer.Equals(source, dest))
            {
                return;
            }

            dest.ItemOperations.AddRange(source.ItemOperations);
        }
    }
}
