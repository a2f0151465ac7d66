using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// The farm's audit tree flattened into one keyed collection per level, so an event's
    /// operation is looked up by the key of each scope that may cover it.
    /// </summary>
    public class AuditConfigurationList
    {
        public AuditConfigurationList(FarmAuditItem source)
        {
            Source = source;
            WebApps = new Dictionary<Guid, WebAppAuditItem>();
            Sites = new Dictionary<SiteKey, SiteAuditItem>();
            WebSites = new Dictionary<WebSiteKey, WebAuditItem>();
            Lists = new Dictionary<ListKey, ListAuditItem>();
            ListItems = new Dictionary<ListItemKey, ListItemAuditItem>();
        }

        public FarmAuditItem Source { get; private set; }

        /// <summary>
        /// The source farm's snapshot item (005 updates its state with the others).
        /// </summary>
        public SnapshotAuditItem Snapshot
        {
            get { return Source == null ? null : Source.Snapshot; }
        }

        public IDictionary<Guid, WebAppAuditItem> WebApps { get; private set; }

        public IDictionary<SiteKey, SiteAuditItem> Sites { get; private set; }

        public IDictionary<WebSiteKey, WebAuditItem> WebSites { get; private set; }

        public IDictionary<ListKey, ListAuditItem> Lists { get; private set; }

        public IDictionary<ListItemKey, ListItemAuditItem> ListItems { get; private set; }

        public bool OperationExists<TOperation, TFilter>(SiteKey key, AuditOperationModel<TOperation, TFilter> operation)
            where TOperation : struct, IComparable where TFilter : IConvertible
        {
            return Covers(Find(Sites, key), operation);
        }

        public bool OperationExists<TOperation, TFilter>(WebSiteKey key, AuditOperationModel<TOperation, TFilter> operation)
            where TOperation : struct, IComparable where TFilter : IConvertible
        {
            return Covers(Find(WebSites, key), operation);
        }

        public bool OperationExists<TOperation, TFilter>(ListKey key, AuditOperationModel<TOperation, TFilter> operation)
            where TOperation : struct, IComparable where TFilter : IConvertible
        {
            return Covers(Find(Lists, key), operation);
        }

        public bool OperationExists<TOperation, TFilter>(ListItemKey key, AuditOperationModel<TOperation, TFilter> operation)
            where TOperation : struct, IComparable where TFilter : IConvertible
        {
            return Covers(Find(ListItems, key), operation);
        }

        private static TItem Find<TKey, TItem>(IDictionary<TKey, TItem> items, TKey key) where TItem : class
        {
            TItem item;
            return key != null && items.TryGetValue(key, out item) ? item : null;
        }

        /// <summary>
        /// The item covers the operation where one of its operation sets of this kind holds the
        /// same operation with a filter sharing a flag with the one asked for.
        /// </summary>
        private static bool Covers<TOperation, TFilter>(object item, AuditOperationModel<TOperation, TFilter> operation)
            where TOperation : struct, IComparable where TFilter : IConvertible
        {
            if (item == null)
            {
                return false;
            }
            long wanted = operation.OperationFilter.ToInt64(null);
            return item.GetType().GetProperties()
                .Where(x => typeof(IEnumerable<AuditOperationModel<TOperation, TFilter>>).IsAssignableFrom(x.PropertyType) && x.GetIndexParameters().Length == 0)
                .Select(x => (IEnumerable<AuditOperationModel<TOperation, TFilter>>)x.GetValue(item, null))
                .Where(x => x != null)
                .Any(x => x.Any(y => y.Operation.CompareTo(operation.Operation) == 0 && (y.OperationFilter.ToInt64(null) & wanted) != 0));
        }
    }
}
