using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Configurations
{
    /// <summary>
    /// The agent's work on an audit configuration: finds its items by key, takes from it what another
    /// configuration or a failed update already covers, drops the items left with nothing to do, and
    /// writes it as XML for the log.
    /// </summary>
    internal class AuditConfigurationHelper
    {
        public AuditConfigurationHelper(AuditConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            Configuration = configuration;
        }

        public AuditConfiguration Configuration { get; private set; }

        public SiteAuditConfiguration Find(SiteKey key)
        {
            return Configuration.SiteConfigurations.FirstOrDefault(i => Equals(i.Id, key));
        }

        public WebAuditConfiguration Find(WebSiteKey key)
        {
            var site = Find(key.SiteKey);
            return site == null ? null : site.WebConfigurations.FirstOrDefault(i => i.Id == key.Id);
        }

        public ListAuditConfiguration Find(ListKey key)
        {
            var web = Find(key.WebSiteKey);
            return web == null ? null : web.ListConfigurations.FirstOrDefault(i => i.Id == key.Id);
        }

        public ItemAuditConfiguration Find(ListItemKey key)
        {
            var list = Find(key.ListKey);
            return list == null ? null : list.ItemConfigurations.FirstOrDefault(i => i.Id == key.Id);
        }

        /// <summary>
        /// The webs whose parent web is the given one.
        /// </summary>
        public static IEnumerable<WebAuditConfiguration> GetChildWebs(Guid parentWebId, IEnumerable<WebAuditConfiguration> webs)
        {
            return webs.Where(i => i.ParentWebId == parentWebId);
        }

        /// <summary>
        /// The web without a parent web, or null.
        /// </summary>
        public static WebAuditConfiguration GetRootWeb(IEnumerable<WebAuditConfiguration> webs)
        {
            return webs.FirstOrDefault(i => i.ParentWebId == Guid.Empty);
        }

        public static string Serialize(AuditConfiguration configuration)
        {
            var serializer = new XmlSerializer(typeof(AuditConfiguration));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, configuration);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Takes out each operation that the same item of the other configuration also has.
        /// </summary>
        public void RemoveCommonAuditOperations(AuditConfiguration other)
        {
            var otherHelper = new AuditConfigurationHelper(other);
            foreach (var site in Configuration.SiteConfigurations)
            {
                var otherSite = otherHelper.Find(site.Id);
                if (otherSite == null)
                {
                    continue;
                }
                site.SiteOperations.ExceptWith(otherSite.SiteOperations);
                site.WebOperations.ExceptWith(otherSite.WebOperations);
                site.ListOperations.ExceptWith(otherSite.ListOperations);
                site.ItemOperations.ExceptWith(otherSite.ItemOperations);
                if (site.SecurityOperations != null && otherSite.SecurityOperations != null)
                {
                    site.SecurityOperations = site.SecurityOperations.Value & ~otherSite.SecurityOperations.Value;
                }
                if (site.AuditLogTrimmingRetention == otherSite.AuditLogTrimmingRetention)
                {
                    site.AuditLogTrimmingRetention = null;
                }

                foreach (var web in site.WebConfigurations)
                {
                    var otherWeb = otherSite.WebConfigurations.FirstOrDefault(i => i.Id == web.Id);
                    if (otherWeb == null)
                    {
                        continue;
                    }
                    web.WebOperations.ExceptWith(otherWeb.WebOperations);
                    web.ListOperations.ExceptWith(otherWeb.ListOperations);
                    web.ItemOperations.ExceptWith(otherWeb.ItemOperations);
                    if (web.AuditView == otherWeb.AuditView)
                    {
                        web.AuditView = null;
                    }

                    foreach (var list in web.ListConfigurations)
                    {
                        var otherList = otherWeb.ListConfigurations.FirstOrDefault(i => i.Id == list.Id);
                        if (otherList == null)
                        {
                            continue;
                        }
                        list.ListOperations.ExceptWith(otherList.ListOperations);
                        list.ItemOperations.ExceptWith(otherList.ItemOperations);

                        foreach (var item in list.ItemConfigurations)
                        {
                            var otherItem = otherList.ItemConfigurations.FirstOrDefault(i => i.Id == item.Id);
                            if (otherItem != null)
                            {
                                item.ItemOperations.ExceptWith(otherItem.ItemOperations);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes out each operation whose status reports an error for its item.
        /// </summary>
        public void RemoveFailedOperations(AuditConfigurationItemsStatus status)
        {
            if (status == null)
            {
                return;
            }

            foreach (var site in Configuration.SiteConfigurations)
            {
                var failed = GetFailed(status.SiteItems, site.Id);
                site.SiteOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                site.WebOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                site.ListOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                site.ItemOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));

                foreach (var web in site.WebConfigurations)
                {
                    var webKey = new WebSiteKey(web.Id, site.Id);
                    failed = GetFailed(status.WebItems, webKey);
                    web.WebOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                    web.ListOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                    web.ItemOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));

                    foreach (var list in web.ListConfigurations)
                    {
                        var listKey = new ListKey(list.Id, webKey);
                        failed = GetFailed(status.ListItems, listKey);
                        list.ListOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                        list.ItemOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));

                        foreach (var item in list.ItemConfigurations)
                        {
                            failed = GetFailed(status.ListItemItems, new ListItemKey(item.Id, listKey));
                            item.ItemOperations.RemoveWhere(i => failed.Contains(i.GetNativeOperation()));
                        }
                    }
                }
            }
        }

        private static HashSet<AuditOperation> GetFailed<TKey>(IDictionary<TKey, MonitoredItemStatus> items, TKey key)
        {
            MonitoredItemStatus itemStatus;
            if (items == null || !items.TryGetValue(key, out itemStatus))
            {
                return new HashSet<AuditOperation>();
            }
            return new HashSet<AuditOperation>(itemStatus.Operations.Where(i => i.Value.Errors.Count > 0).Select(i => i.Key));
        }

        /// <summary>
        /// Drops items, lists, webs and sites left with nothing to do; a web stays while another
        /// web names it as its parent.
        /// </summary>
        public void RemoveNotUsedItems()
        {
            foreach (var site in Configuration.SiteConfigurations)
            {
                foreach (var web in site.WebConfigurations)
                {
                    foreach (var list in web.ListConfigurations)
                    {
                        list.ItemConfigurations.RemoveWhere(i => i.ItemOperations.Count == 0);
                    }
                    web.ListConfigurations.RemoveWhere(i => i.ListOperations.Count == 0 && i.ItemOperations.Count == 0 && i.ItemConfigurations.Count == 0);
                }

                var parents = new HashSet<Guid>(site.WebConfigurations.Select(i => i.ParentWebId));
                site.WebConfigurations.RemoveWhere(i => i.WebOperations.Count == 0 && i.ListOperations.Count == 0
                    && i.ItemOperations.Count == 0 && i.ListConfigurations.Count == 0 && i.AuditView == null && !parents.Contains(i.Id));
            }

            Configuration.SiteConfigurations.RemoveWhere(i => i.SiteOperations.Count == 0 && i.WebOperations.Count == 0
                && i.ListOperations.Count == 0 && i.ItemOperations.Count == 0 && i.WebConfigurations.Count == 0
                && (i.SecurityOperations == null || (ulong)i.SecurityOperations.Value == 0) && i.AuditLogTrimmingRetention == null);
        }
    }
}
