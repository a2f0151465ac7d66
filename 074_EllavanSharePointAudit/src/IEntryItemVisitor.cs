/*
 * Visitor with one overload per audit entry kind: unknown entries, sites, webs, lists, list items
 * and documents.
 */
namespace Ellavan.SharePoint.Audit
{
    internal interface IEntryItemVisitor
    {
        void Visit(UnknownEntryItem item);

        void Visit(SiteEntryItem item);

        void Visit(WebSiteEntryItem item);

        void Visit(ListEntryItem item);

        void Visit(ListItemEntryItem item);

        void Visit(DocumentEntryItem item);
    }
}
