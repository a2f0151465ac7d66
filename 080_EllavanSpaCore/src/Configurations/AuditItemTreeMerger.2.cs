using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// Merges one farm tree into another, level by level, matching items by id: an item only in
    /// the source is copied in (or referenced, with copyOnlyReference); an item in both is merged
    /// where the custom merger accepts it, its security flags and operations joined and its
    /// children merged the same way.
    /// </summary>
    public partial class AuditItemTreeMerger
    {
        public FarmAuditItem Merge(FarmAuditItem source, FarmAuditItem dest)
        {
            if (source == null)
            {
                return dest;
            }
            if (dest == null)
            {
                return GetCopyStrategy<FarmAuditItem>()(source);
            }
            if (!Merge((AuditItem)source, dest))
            {
                return dest;
            }
            foreach (var webApp in source.WebApps)
            {
                var target = dest.WebApps.FirstOrDefault(x => x.Id == webApp.Id);
                if (target == null)
                {
                    dest.WebApps.Add(GetCopyStrategy<WebAppAuditItem>()(webApp));
                }
                else if (Merge(webApp, target))
                {
                    MergeSites(webApp, target);
                }
            }
            return dest;
        }

        private void MergeSites(WebAppAuditItem source, WebAppAuditItem dest)
        {
            foreach (var site in source.Sites)
            {
                var target = dest.Sites.FirstOrDefault(x => x.Id == site.Id);
                if (target == null)
                {
                    dest.Sites.Add(GetCopyStrategy<SiteAuditItem>()(site));
                    continue;
                }
                if (!Merge(site, target, dest.IsCentralAdministration))
                {
                    continue;
                }
                Merge((SharePointAuditItem)site, target);
                target.SiteAuditOperations.UnionWith(site.SiteAuditOperations);
                target.WebAuditOperations.UnionWith(site.WebAuditOperations);
                target.ListAuditOperations.UnionWith(site.ListAuditOperations);
                target.ItemAuditOperations.UnionWith(site.ItemAuditOperations);
                foreach (var web in site.Webs)
                {
                    var targetWeb = target.Webs.FirstOrDefault(x => x.Id == web.Id);
                    if (targetWeb == null)
                    {
                        target.Webs.Add(GetCopyStrategy<WebAuditItem>()(web));
                    }
                    else if (Merge((AuditItem)web, targetWeb))
                    {
                        MergeWeb(web, targetWeb);
                    }
                }
            }
        }

        private void MergeWeb(WebAuditItem source, WebAuditItem dest)
        {
            Merge((SharePointAuditItem)source, dest);
            dest.WebAuditOperations.UnionWith(source.WebAuditOperations);
            dest.ListAuditOperations.UnionWith(source.ListAuditOperations);
            dest.ItemAuditOperations.UnionWith(source.ItemAuditOperations);
            foreach (var list in source.Lists)
            {
                var target = dest.Lists.FirstOrDefault(x => x.Id == list.Id);
                if (target == null)
                {
                    dest.Lists.Add(GetCopyStrategy<ListAuditItem>()(list));
                    continue;
                }
                if (!Merge((AuditItem)list, target))
                {
                    continue;
                }
                Merge((SharePointAuditItem)list, target);
                target.ListAuditOperations.UnionWith(list.ListAuditOperations);
                target.ItemAuditOperations.UnionWith(list.ItemAuditOperations);
                var comparer = new AuditItemIdComparer<ListItemAuditItem>();
                foreach (var item in list.ListItems)
                {
                    var targetItem = target.ListItems.FirstOrDefault(x => comparer.Equals(x, item));
                    if (targetItem == null)
                    {
                        target.ListItems.Add(GetCopyStrategy<ListItemAuditItem>()(item));
                    }
                    else
                    {
                        Merge(item, targetItem, comparer);
                    }
                }
            }
        }

        private sealed class AuditItemIdComparer<T> : IEqualityComparer<T> where T : AuditItem
        {
            public bool Equals(T x, T y)
            {
                return x != null && y != null && x.Id == y.Id;
            }

            public int GetHashCode(T obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
