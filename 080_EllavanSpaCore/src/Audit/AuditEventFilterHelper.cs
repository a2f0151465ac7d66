/*
 * Finds, for an audit event, the identifier of the object it concerns and the key of the web site
 * holding it. Each public method builds a new private visitor and a result holder, then passes
 * both to the event's AcceptVisitor; the Visit overloads, one per event type for each holder type,
 * write the answer into the holder. GetObjectId demands a value and throws when none was written,
 * while GetWebSiteKey starts from null and returns whatever the overloads left there. No state
 * outlives a call.
 */
using System;
using System.Globalization;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Audit
{
	/// <summary>
	/// Has no fields, so one instance can serve any number of calls; every call makes its own
	/// visitor and holder.
	/// </summary>
	internal class AuditEventFilterHelper
	{
        /// <summary>
        /// NOTE: will throw InvalidOpertationException if x doesn't have a valid ObjectId
        /// </summary>
        public Guid GetObjectId(Event x)
        {
            // Checked first so a null event fails with ArgumentNullException naming the parameter,
            // not with a NullReferenceException from AcceptVisitor.
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            var visitor = new Visitor();

            var res = new ContextWrapper<Guid>();

            x.AcceptVisitor(res, visitor);

            // When no overload assigned the holder, this check comes before Value.Value is read,
            // so the caller gets an InvalidOperationException with LogUtils event details instead
            // of a default Guid.
            if (!res.HasValue)
            {
                // Formatted with the invariant culture so the message text does not depend on the
                // thread's locale.
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Event '{0}' does not have object id",
                    LogUtils.GetEventInfo(x)));
            }

            return res.Value.Value;
        }

        /// <summary>
        /// NULL is a valid response if item is site collection event, or web creation event
        /// (of course, web deletion event is always assosiated with site key, but we will be able to get it from behaviors)
        /// </summary>
        public WebSiteKey GetWebSiteKey(Event x)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            var visitor = new Visitor();

            // by default there is no web site context
            var res = new Reference<WebSiteKey>(null);

            // Afterwards the holder is still null for site collection and receiver error events,
            // and for a custom event whose own WebSiteKey is null.
            x.AcceptVisitor(res, visitor);

            return res.Value;

        }

        /// <summary>
        /// Implements both visitor interfaces, so a single instance answers both queries; the
        /// holder's type decides which group of overloads is used.
        /// </summary>
        private sealed class Visitor : IContextEventVisitor<ContextWrapper<Guid>>, IContextEventVisitor<Reference<WebSiteKey>>
        {
            #region Implementation of IContextEventVisitor<ContextWrapper<Guid>>

            /// <summary>
            /// For a site collection event, the object id is the site collection key's Id.
            /// </summary>
            public void Visit(ContextWrapper<Guid> x, SiteCollectionEvent y)
            {
                x.Value = y.SiteKey.Id;
            }

            /// <summary>
            /// Reads the Id from the key that the private GetKey overload for lists returns.
            /// </summary>
            public void Visit(ContextWrapper<Guid> x, ListEvent y)
            {
                x.Value = GetKey(y).Id;
            }

            public void Visit(ContextWrapper<Guid> x, ListItemEvent y)
            {
                x.Value = GetKey(y).Id;
            }

            public void Visit(ContextWrapper<Guid> x, WebSiteEvent y)
            {
                x.Value = GetKey(y).Id;
            }

            /// <summary>
            /// The cast makes overload resolution pick the ListItemEvent overload; without it this
            /// call would select this same method again and recurse without end. Every specific
            /// list item overload below does the same.
            /// </summary>
            public void Visit(ContextWrapper<Guid> x, ListItemAddedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemAttachmentDeletedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemAttachmentAddedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemCheckedOutEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemCheckedInEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemFileMovedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemFileConvertedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemUpdatedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemDeletedEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, ListItemUncheckedOutEvent y)
            {
                Visit(x, (ListItemEvent)y);
            }

            public void Visit(ContextWrapper<Guid> x, CustomSPEvent y)
            {
                // Custom events carry the item id directly rather than deriving it from a key, so
                // any object type can be reported.
                x.Value = y.ItemId;
            }

            public void Visit(ContextWrapper<Guid> x, ReceiverErrorEvent y)
            {
                // A receiver error is attributed to its site collection, the same as a site
                // collection event.
                x.Value = y.SiteKey.Id;
            }

            #endregion

            #region Implementation of IContextEventVisitor<Reference<WebSiteKey>>

            /// <summary>
            /// because we can't be sure if item is visited with site collection/list/list item, or web event
            /// (NOTE: we can be sure if we use SPOnline - all events except site collection deletion should have web context)
            /// </summary>
            public void Visit(Reference<WebSiteKey> x, SiteCollectionEvent y)
            {
                x.Value = null;
            }

            public void Visit(Reference<WebSiteKey> x, ListEvent y)
            {
                // The web that contains the list, taken from the list's own key.
                x.Value = Visitor.GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemEvent y)
            {
                x.Value = Visitor.GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, WebSiteEvent y)
            {
                // For a web event, the web's own key is the context, not a parent key.
                x.Value = y.Id;
            }

            /// <summary>
            /// Unlike the object id overloads, these specific list item overloads call the helper
            /// directly instead of forwarding through a cast; the result is the same parent web
            /// key.
            /// </summary>
            public void Visit(Reference<WebSiteKey> x, ListItemAddedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemAttachmentDeletedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemAttachmentAddedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemCheckedOutEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemCheckedInEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemFileMovedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemFileConvertedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemUpdatedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemDeletedEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, ListItemUncheckedOutEvent y)
            {
                x.Value = GetParentWebSiteKey(y);
            }

            public void Visit(Reference<WebSiteKey> x, CustomSPEvent y)
            {
                // since custom external web event (say, object changed in search index)
                // may be related to any object (site collection, web, list, or list item)

                x.Value = y.WebSiteKey;
            }

            /// <summary>
            /// 'not sure' means 'null'
            /// </summary>
            public void Visit(Reference<WebSiteKey> x, ReceiverErrorEvent y)
            {
                x.Value = null;
            }

            #endregion

            #region  private helper methods

            /// <summary>
            /// These GetKey overloads return the event's full key; the object id overloads then
            /// read its Id.
            /// </summary>
            private static WebSiteKey GetKey(WebSiteEvent x)
            {
                WebSiteEvent ex = x;
                return ex.Id;
            }

            private static ListKey GetKey(ListEvent x)
            {
                ListEvent y = x;
                return y.Id;
            }

            private static ListItemKey GetKey(ListItemEvent x)
            {
                ListItemEvent ex = x;
                return ex.Id;
            }

            /// <summary>
            /// Static helpers that go up the key chain to the containing web, with no lookup.
            /// </summary>
            private static WebSiteKey GetParentWebSiteKey(ListEvent x)
            {
                ListEvent ex = x;
                return ex.Id.WebSiteKey;
            }

            private static WebSiteKey GetParentWebSiteKey(ListItemEvent x)
            {
                ListItemEvent ex = x;
                // Goes two steps: item key to list key, then list key to web key, so an item event
                // yields the web holding its list.
                return ex.Id.ListKey.WebSiteKey;
            }

            #endregion
        }
    }
}
