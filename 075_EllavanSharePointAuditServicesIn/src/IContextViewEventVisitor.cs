
/*
 * Declares a visitor over view audit events for lists, list items and a general view event, each
 * Visit taking a context.
 */
namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    public interface IContextViewEventVisitor<in TContext>
    {
        void Visit(TContext context, ListViewEvent source);

        void Visit(TContext context, ListItemViewEvent source);

        void Visit(TContext context, ViewEvent source);
    }
}
