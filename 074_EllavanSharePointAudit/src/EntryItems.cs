/*
 * Models the target of an audit entry as a small class hierarchy visited through
 * IEntryItemVisitor. Each concrete type's Accept calls the Visit overload for its own type, so a
 * visitor such as SharePointEventFilter can treat site, web, list, list item and document targets
 * differently without casts. Each item keeps its own Guid plus its parent's key: a list item
 * carries a ListKey, which carries a WebSiteKey, which carries a SiteKey, so callers can walk up
 * to the site. ItemType reports the matching AuditEventItemType, and the string properties are
 * left for callers to fill in.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

using Microsoft.SharePoint;

namespace Ellavan.SharePoint.Audit
{
    abstract class EntryItem
    {
        /// <summary>
        /// Every override repeats visitor.Visit(this) because overload resolution uses the static
        /// type of this inside each class.
        /// </summary>
        public abstract void Accept(IEntryItemVisitor visitor);

        public abstract AuditEventItemType ItemType { get; }

        protected EntryItem(Guid id)
        {
            ItemId = id;
        }

        public Guid ItemId { get; private set; }
    }

    class UnknownEntryItem : EntryItem
    {
        /// <summary>
        /// Starts false in the constructor; ViewEventFactory drops view events for unknown items
        /// whose flag is still false.
        /// </summary>
        public bool ItemExists { get; set; }

        public UnknownEntryItem(Guid id) : base(id) { ItemExists = false; }

        public override AuditEventItemType ItemType { get { return AuditEventItemType.Unknown; } }

        public override void Accept(IEntryItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    class SiteEntryItem : EntryItem
    {
        public SiteEntryItem(Guid id) : base(id) { }

        public override AuditEventItemType ItemType { get { return AuditEventItemType.Site; } }

        public override void Accept(IEntryItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    class WebSiteEntryItem : EntryItem
    {
        /// <summary>
        /// ItemId is the web's own id, while Site keeps the owning site key that the filter needs
        /// to rebuild a WebSiteKey.
        /// </summary>
        public WebSiteEntryItem(WebSiteKey webSite) : base(webSite.Id) { Site = webSite.SiteKey; }
        public SiteKey Site { get; private set; }

        public override AuditEventItemType ItemType { get { return AuditEventItemType.Web; } }

        public override void Accept(IEntryItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    class ListEntryItem : EntryItem
    {
        /// <summary>
        /// ItemId is the list id; WebSite keeps the parent web key, so a ListKey can be rebuilt
        /// from the two.
        /// </summary>
        public ListEntryItem(ListKey list) : base(list.Id) { WebSite = list.WebSiteKey; }

        public string Title { get; set; }

        public string Template { get; set; }

        public WebSiteKey WebSite { get; private set; }

        public string WebSiteUrl { get; set; }

        public string RootFolderUrl { get; set; }

        public override AuditEventItemType ItemType { get { return AuditEventItemType.List; } }

        public override void Accept(IEntryItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    class ListItemEntryItem : EntryItem
    {
        public ListKey List { get; private set; }
        public ListItemEntryItem(ListItemKey listItem) : base(listItem.Id) { List = listItem.ListKey; }

        public string DisplayName { get; set; }

        public string WebSiteUrl { get; set; }

        public string ListTitle { get; set; }

        public string ListTemplate { get; set; }

        public string ListRootFolderUrl { get; set; }

        public override AuditEventItemType ItemType { get { return AuditEventItemType.ListItem; } }

        public override void Accept(IEntryItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// A document is a list item, so any "is ListItemEntryItem" test also matches documents.
    /// </summary>
    class DocumentEntryItem : ListItemEntryItem
    {
        public DocumentEntryItem(ListItemKey key) : base(key) { }

        public override AuditEventItemType ItemType { get { return AuditEventItemType.Document; } }

        /// <summary>
        /// Overridden again so that the visitor's DocumentEntryItem overload is chosen instead of
        /// the list item one.
        /// </summary>
        public override void Accept(IEntryItemVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
