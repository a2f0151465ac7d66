
/*
 * Declares a visitor over content-change audit events, with one Visit overload per event class,
 * each of which also receives a caller-supplied context.
 */
namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// TContext is contravariant, so a visitor written for a general context type such as object
    /// can be used where a visitor for a more specific context is expected.
    /// </summary>
    public interface IContextEventVisitor<in TContext>
    {
        /// <summary>
        /// The overload is picked at compile time from the static type of source, so an event held
        /// in a variable of a base event type reaches that base type's overload.
        /// </summary>
        void Visit(TContext context, SiteCollectionEvent source);

        void Visit(TContext context, WebSiteEvent source);

        void Visit(TContext context, ListEvent source);

        void Visit(TContext context, ListItemEvent source);

        void Visit(TContext context, ListItemAddedEvent source);

        void Visit(TContext context, ListItemAttachmentDeletedEvent source);

        void Visit(TContext context, ListItemAttachmentAddedEvent source);

        void Visit(TContext context, ListItemCheckedOutEvent source);

        void Visit(TContext context, ListItemCheckedInEvent source);

        void Visit(TContext context, ListItemFileMovedEvent source);

        void Visit(TContext context, ListItemFileConvertedEvent source);

        void Visit(TContext context, ListItemUpdatedEvent source);

        void Visit(TContext context, ListItemDeletedEvent source);

        void Visit(TContext context, ListItemUncheckedOutEvent source);

        void Visit(TContext context, CustomSPEvent source);

        void Visit(TContext context, ReceiverErrorEvent source);
    }
}
