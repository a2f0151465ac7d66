/*
 * Decides, one entry item at a time, whether an audit entry's target lies inside the web sites,
 * lists and list items selected in an AuditEventFilter. Callers set Source, pass this visitor to
 * an item's Accept, then call ResetResult, which returns the match and clears it. Without that
 * reset, a match from an earlier item would carry over, because each Visit only ORs into result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
    class SharePointEventFilter : IEntryItemVisitor
    {
        private bool result;

        public SharePointEventFilter()
        {
            result = false;
        }
        public AuditEventFilter Source { get; set; }

        public bool ResetResult()
        {
            var r = result;
            result = false;
            return r;
        }

        /// <summary>
        /// Unknown and site-level items never match and leave result unchanged.
        /// </summary>
        public void Visit(UnknownEntryItem item)
        {
        }

        public void Visit(SiteEntryItem item)
        {
        }

        public void Visit(WebSiteEntryItem item)
        {
            result |= ContainsWebSite(new WebSiteKey(item.ItemId, item.Site));
        }

        public void Visit(ListEntryItem item)
        {
            // A list matches if its web is selected or the list itself is; for example, a filter
            // holding only the list's web key matches every list in that web.
            result |= ContainsWebSite(item.WebSite) || Source.ListKeys.Contains(new ListKey(item.ItemId, item.WebSite));
        }

        public void Visit(ListItemEntryItem item)
        {
            result |= ContainsWebSite(item.List.WebSiteKey) || Source.ListKeys.Contains(item.List) ||
                      Source.ListItemKeys.Contains(new ListItemKey(item.ItemId, item.List));
        }

        /// <summary>
        /// Same test as for plain list items: a document matches through its web, its list or its
        /// own key.
        /// </summary>
        public void Visit(DocumentEntryItem item)
        {
            result |= ContainsWebSite(item.List.WebSiteKey) || Source.ListKeys.Contains(item.List) ||
                      Source.ListItemKeys.Contains(new ListItemKey(item.ItemId, item.List));
        }

        /// <summary>
        /// A key pairing AllWebSiteFakeElementId with a site key stands for every web of that site,
        /// so it is tried before the exact web key.
        /// </summary>
        private bool ContainsWebSite(WebSiteKey webSitekey)
        {
            return Source.WebSiteKeys.Contains(new WebSiteKey(WebSiteConfiguration.AllWebSiteFakeElementId,
                                                              webSitekey.SiteKey)) ||
                   Source.WebSiteKeys.Contains(webSitekey);
        }
    }
}
