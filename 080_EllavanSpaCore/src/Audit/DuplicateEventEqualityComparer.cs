/*
 * Decides whether two audit events are duplicates and hashes them to match, so it can serve as an
 * IEqualityComparer<Event> for sets, dictionaries or distinct filtering. Equals and GetHashCode
 * never inspect the event type themselves: each hands a small context object to the event's
 * AcceptVisitor, and the private ComparerVisitor picks the comparison or hash routine for that
 * concrete event type. Every type-specific routine first applies the shared field checks in
 * CommonEquals or CalcHashCode and then adds that type's own fields. Some routines build on
 * others, as the attachment and file-moved checks do on the list item check.
 */
namespace Ellavan.Spa.Core.Audit
{
    using System;
    using System.Collections.Generic;

    using Ellavan.Spa.Common;
    using Ellavan.SharePoint.Audit.Services.Interfaces;

    /// <summary>
    /// Stateless apart from the per-call context objects, so one instance can be shared between
    /// collections.
    /// </summary>
    internal class DuplicateEventEqualityComparer : IEqualityComparer<Event>
    {
        /// <summary>
        /// Returns true for the same reference or for two non-null events that the visitor finds
        /// field-equal, and false when exactly one side is null.
        /// </summary>
        public bool Equals(Event x, Event y)
        {
            // Also covers both arguments being null, which counts as equal.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // ComparerVisitor has no fields; all per-call state lives in the context, so creating
            // one per call keeps concurrent comparisons apart.
            var visitor = new ComparerVisitor();

            // The argument y rides along as Source while x is visited, so the routine is chosen by
            // x's runtime type and y must then match that type.
            var result = new EqualityContext
            {
                Source = y,
                Result = false
            };

            // The event calls back the Visit overload for its own type, which writes the outcome
            // into result.Result.
            x.AcceptVisitor(result, visitor);

            // Stays false if no Visit overload ran, because the context starts with Result set to
            // false.
            return result.Result;
        }

        /// <summary>
        /// Bridges the visitor to the typed routines: x is the Source event and y the visited one.
        /// When Source is not a T, the pair is unequal without running func. Because the test uses
        /// "is", a Source whose type derives from T also passes and is compared on T's fields only.
        /// </summary>
        private static bool Compare<T>(Event x, T y, Func<T, T, bool> func) where T : Event
        {
            if (x is T value)
            {
                return func(value, y);
            }

            return false;
        }

        /// <summary>
        /// Compares the fields shared by every event type; each type-specific equality routine
        /// calls this before checking its own fields.
        /// </summary>
        private static bool CommonEquals(Event x, Event y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The static string.Equals is ordinal and case-sensitive and treats two nulls as
            // equal, so a null Url matches only another null Url.
            return x.CorrelationId.Equals(y.CorrelationId) 
                && x.SiteKey.Equals(y.SiteKey) 
                && string.Equals(x.Url, y.Url)
                && string.Equals(x.UserLogin, y.UserLogin)
                && string.Equals(x.UserDisplayName, y.UserDisplayName)
                && string.Equals(x.UserHostAddress, y.UserHostAddress)
                && string.Equals(x.MacAddress, y.MacAddress)
                && string.Equals(x.WebApplicationUrl, y.WebApplicationUrl)
                && string.Equals(x.SiteUrl, y.SiteUrl);
        }

        /// <summary>
        /// Hash counterpart of CommonEquals, built from the same shared fields; the type-specific
        /// hash routines start from this value.
        /// </summary>
        private static int CalcHashCode(Event x)
        {
            if (x is null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            // Seeds the hash with the two key fields before folding in the string fields.
            int result = x.CorrelationId.GetHashCode() ^ x.SiteKey.GetHashCode();

            // Null strings are skipped by CalcHash, so a null field adds nothing to the hash, just
            // as two nulls compare equal in CommonEquals.
            CalcHash(x.Url, ref result);
            CalcHash(x.UserLogin, ref result);
            CalcHash(x.UserDisplayName, ref result);
            CalcHash(x.UserHostAddress, ref result);
            CalcHash(x.MacAddress, ref result);
            CalcHash(x.WebApplicationUrl, ref result);
            CalcHash(x.SiteUrl, ref result);

            return result;
        }

        /// <summary>
        /// Site collection events match when the shared fields, the id, the operation, both
        /// relative URLs and the title all match.
        /// </summary>
        private static bool SiteCollectionEventEquals(SiteCollectionEvent x, SiteCollectionEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return CommonEquals(x, y) 
                && x.Id.Equals(y.Id) 
                && x.Operation == y.Operation 
                && string.Equals(x.RelativeUrl, y.RelativeUrl) 
                && string.Equals(x.NewRelativeUrl, y.NewRelativeUrl) 
                && string.Equals(x.Title, y.Title);
        }

        /// <summary>
        /// Folds in the same extra fields that SiteCollectionEventEquals compares, on top of the
        /// shared hash.
        /// </summary>
        private static int SiteCollectionEventCalcHashCode(SiteCollectionEvent x)
        {
            int result = CalcHashCode(x) ^ x.Id.GetHashCode() ^ x.Operation.GetHashCode();
            CalcHash(x.RelativeUrl, ref result);
            CalcHash(x.NewRelativeUrl, ref result);
            CalcHash(x.Title, ref result);

            return result;
        }

        /// <summary>
        /// Custom events add the event name, item type and document location to the shared fields.
        /// WebSiteKey is matched by reference, so two distinct key objects with equal content do
        /// not match.
        /// </summary>
        private static bool CustomSPEventEquals(CustomSPEvent x, CustomSPEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return CommonEquals(x, y) 
                && x.EventName == y.EventName 
                && x.ItemType == y.ItemType 
                && string.Equals(x.DocLocation, y.DocLocation)
                && x.ItemType == y.ItemType
                && ReferenceEquals(x.WebSiteKey, y.WebSiteKey);
        }

        /// <summary>
        /// Starts from the shared hash, XORs in the hashes of the compared non-string fields, then
        /// adds the document location.
        /// </summary>
        private static int CustomSPEventCalcHashCode(CustomSPEvent x)
        {
            int result = CalcHashCode(x) 
                ^ x.EventName.GetHashCode()
                ^ x.ItemType.GetHashCode() 
                ^ x.ItemType.GetHashCode() 
                ^ x.WebSiteKey.GetHashCode();

            CalcHash(x.DocLocation, ref result);

            return result;
        }

        /// <summary>
        /// Receiver error events add only the message text to the shared fields.
        /// </summary>
        private static bool ReceiverErrorEventEquals(ReceiverErrorEvent x, ReceiverErrorEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return CommonEquals(x, y) 
                && string.Equals(x.Message, y.Message);
        }

        /// <summary>
        /// Shared hash plus the message; a null message leaves the shared hash unchanged.
        /// </summary>
        private static int ReceiverErrorEventCalcHashCode(ReceiverErrorEvent x)
        {
            int result = CalcHashCode(x);
            CalcHash(x.Message, ref result);

            return result;
        }

        /// <summary>
        /// Web site events extend the site collection checks with the parent id and the template.
        /// </summary>
        private static bool WebSiteEventEquals(WebSiteEvent x, WebSiteEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return CommonEquals(x, y) 
                && x.Id.Equals(y.Id)
                && x.ParentId == y.ParentId 
                && x.Operation == y.Operation
                && string.Equals(x.RelativeUrl, y.RelativeUrl)
                && string.Equals(x.NewRelativeUrl, y.NewRelativeUrl)
                && string.Equals(x.Title, y.Title)
                && string.Equals(x.Template, y.Template);
        }

        /// <summary>
        /// Mirrors WebSiteEventEquals: id, parent id and operation are XORed in directly, and the
        /// four strings go through CalcHash.
        /// </summary>
        private static int WebSiteEventCalcHashCode(WebSiteEvent x)
        {
            int result = CalcHashCode(x) 
                ^ x.Id.GetHashCode() 
                ^ x.ParentId.GetHashCode() 
                ^ x.Operation.GetHashCode();

            CalcHash(x.RelativeUrl, ref result);
            CalcHash(x.NewRelativeUrl, ref result);
            CalcHash(x.Title, ref result);
            CalcHash(x.Template, ref result);

            return result;
        }

        /// <summary>
        /// List events compare the web URL, title and template in addition to the id and operation.
        /// </summary>
        private static bool ListEventEquals(ListEvent x, ListEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return CommonEquals(x, y) 
                && x.Id.Equals(y.Id)
                && x.Operation == y.Operation 
                && string.Equals(x.WebUrl, y.WebUrl)
                && string.Equals(x.Title, y.Title)
                && string.Equals(x.Template, y.Template);
        }

        /// <summary>
        /// XORs in the id, operation and the three strings compared by ListEventEquals.
        /// </summary>
        private static int ListEventCalcHashCode(ListEvent x)
        {
            int result = CalcHashCode(x) 
                ^ x.Id.GetHashCode() 
                ^ x.Operation.GetHashCode();

            CalcHash(x.WebUrl, ref result);
            CalcHash(x.Title, ref result);
            CalcHash(x.Template, ref result);

            return result;
        }

        /// <summary>
        /// Base check for list item events. The visitor also uses it for the item subtypes that
        /// have no extra fields compared here, such as added, updated, deleted and checked-in
        /// events.
        /// </summary>
        private static bool ListItemEventEquals(ListItemEvent x, ListItemEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return CommonEquals(x, y) 
                && x.Id.Equals(y.Id)
                && x.Operation == y.Operation
                && x.ItemType == y.ItemType
                && string.Equals(x.WebUrl, y.WebUrl)
                && string.Equals(x.DisplayName, y.DisplayName)
                && string.Equals(x.ListTitle, y.ListTitle)
                && string.Equals(x.ListTemplate, y.ListTemplate);
        }

        /// <summary>
        /// Base hash for list item events, reused by the subtype hashes so that their values extend
        /// this one rather than starting over.
        /// </summary>
        private static int ListItemEventCalcHashCode(ListItemEvent x)
        {
            int result = CalcHashCode(x)
                ^ x.Id.GetHashCode()
                ^ x.Operation.GetHashCode()
                ^ x.ItemType.GetHashCode();

            CalcHash(x.WebUrl, ref result);
            CalcHash(x.DisplayName, ref result);
            CalcHash(x.ListTitle, ref result);
            CalcHash(x.ListTemplate, ref result);

            return result;
        }

        /// <summary>
        /// Attachment-deleted events match on every list item field and also on the attachment
        /// name.
        /// </summary>
        private static bool ListItemAttachmentDeletedEventEquals(ListItemAttachmentDeletedEvent x, ListItemAttachmentDeletedEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return ListItemEventEquals(x, y) && string.Equals(x.AttachmentName, y.AttachmentName);
        }

        /// <summary>
        /// List item hash plus the attachment name.
        /// </summary>
        private static int ListItemAttachmentDeletedEventCalcHashCode(ListItemAttachmentDeletedEvent x)
        {
            int result = ListItemEventCalcHashCode(x);
            CalcHash(x.AttachmentName, ref result);

            return result;
        }

        /// <summary>
        /// Same rule as the deleted case: list item fields plus the attachment name.
        /// </summary>
        private static bool ListItemAttachmentAddedEventEquals(ListItemAttachmentAddedEvent x, ListItemAttachmentAddedEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return ListItemEventEquals(x, y) && string.Equals(x.AttachmentName, y.AttachmentName);
        }

        /// <summary>
        /// List item hash plus the attachment name, as for the deleted case.
        /// </summary>
        private static int ListItemAttachmentAddedEventCalcHashCode(ListItemAttachmentAddedEvent x)
        {
            int result = ListItemEventCalcHashCode(x);
            CalcHash(x.AttachmentName, ref result);

            return result;
        }


        /// <summary>
        /// File-moved events also require both the before and after URLs to match.
        /// </summary>
        private static bool ListItemFileMovedEventEquals(ListItemFileMovedEvent x, ListItemFileMovedEvent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return ListItemEventEquals(x, y)
                && string.Equals(x.BeforeUrl, y.BeforeUrl)
                && string.Equals(x.AfterUrl, y.AfterUrl);
        }

        /// <summary>
        /// List item hash with both URLs folded in; a null URL contributes nothing.
        /// </summary>
        private static int ListItemFileMovedEventCalcHashCode(ListItemFileMovedEvent x)
        {
            int result = ListItemEventCalcHashCode(x);
            CalcHash(x.BeforeUrl, ref result);
            CalcHash(x.AfterUrl, ref result);

            return result;
        }

        /// <summary>
        /// XOR-folds a string's hash into y and leaves y unchanged for null. Because XOR is
        /// order-independent and self-cancelling, two fields holding the same string cancel out:
        /// with Title and Template both "A", y ^ h ^ h gives back y.
        /// </summary>
        private static void CalcHash(string x, ref int y)
        {
            if (x != null)
            {
                y = y ^ x.GetHashCode();
            }
        }

        /// <summary>
        /// Implements both visitor interfaces: the EqualityContext overloads pick an equality
        /// routine and store a bool, and the ContextWrapper&lt;int&gt; overloads pick a hash
        /// routine and store an int. Each event type has one overload of each kind.
        /// </summary>
        private sealed class ComparerVisitor : IContextEventVisitor<EqualityContext>, IContextEventVisitor<ContextWrapper<int>>
        {
            /// <summary>
            /// Only the context is null-checked here; a null Source reaches Compare, where the "is"
            /// test fails and the result becomes false.
            /// </summary>
            public void Visit(EqualityContext x, SiteCollectionEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, SiteCollectionEventEquals);
            }

            public void Visit(EqualityContext x, ListEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListEventEquals);
            }

            public void Visit(EqualityContext x, ListItemEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            public void Visit(EqualityContext x, WebSiteEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, WebSiteEventEquals);
            }

            /// <summary>
            /// Added events are compared only on their list item fields.
            /// </summary>
            public void Visit(EqualityContext x, ListItemAddedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            /// <summary>
            /// Uses the attachment-aware routine, so the attachment name is compared as well.
            /// </summary>
            public void Visit(EqualityContext x, ListItemAttachmentDeletedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemAttachmentDeletedEventEquals);
            }

            public void Visit(EqualityContext x, ListItemAttachmentAddedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemAttachmentAddedEventEquals);
            }

            public void Visit(EqualityContext x, ListItemCheckedOutEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            public void Visit(EqualityContext x, ListItemCheckedInEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            /// <summary>
            /// Uses the moved-file routine, which also compares the before and after URLs.
            /// </summary>
            public void Visit(EqualityContext x, ListItemFileMovedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemFileMovedEventEquals);
            }

            /// <summary>
            /// Converted events are compared only on their list item fields.
            /// </summary>
            public void Visit(EqualityContext x, ListItemFileConvertedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            public void Visit(EqualityContext x, ListItemUpdatedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            public void Visit(EqualityContext x, ListItemDeletedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            public void Visit(EqualityContext x, ListItemUncheckedOutEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ListItemEventEquals);
            }

            /// <summary>
            /// Routes custom events to their own routine, which also checks the event name, item
            /// type and document location.
            /// </summary>
            public void Visit(EqualityContext x, CustomSPEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, CustomSPEventEquals);
            }

            /// <summary>
            /// Routes receiver error events to the message-based routine.
            /// </summary>
            public void Visit(EqualityContext x, ReceiverErrorEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                x.Result = Compare(x.Source, y, ReceiverErrorEventEquals);
            }

            /// <summary>
            /// Hash overloads reject a null event with ArgumentNullException, whereas the equality
            /// overloads turn such a case into false.
            /// </summary>
            public void Visit(ContextWrapper<int> x, SiteCollectionEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                // Overwrites the context's initial 0 with the type-specific hash.
                x.Value = SiteCollectionEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, WebSiteEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = WebSiteEventCalcHashCode(y);
            }

            /// <summary>
            /// Uses the base list item hash, matching the base routine chosen for added events in
            /// the equality overloads.
            /// </summary>
            public void Visit(ContextWrapper<int> x, ListItemAddedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            /// <summary>
            /// Uses the hash that includes the attachment name, matching the attachment-deleted
            /// equality overload.
            /// </summary>
            public void Visit(ContextWrapper<int> x, ListItemAttachmentDeletedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemAttachmentDeletedEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemAttachmentAddedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemAttachmentAddedEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemCheckedOutEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemCheckedInEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            /// <summary>
            /// Uses the hash with both URLs, matching ListItemFileMovedEventEquals.
            /// </summary>
            public void Visit(ContextWrapper<int> x, ListItemFileMovedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemFileMovedEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemFileConvertedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemUpdatedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemDeletedEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            public void Visit(ContextWrapper<int> x, ListItemUncheckedOutEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ListItemEventCalcHashCode(y);
            }

            /// <summary>
            /// Uses the custom event hash, which covers the same non-string fields as
            /// CustomSPEventEquals.
            /// </summary>
            public void Visit(ContextWrapper<int> x, CustomSPEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = CustomSPEventCalcHashCode(y);
            }

            /// <summary>
            /// Uses the receiver error hash, which adds the message to the shared hash.
            /// </summary>
            public void Visit(ContextWrapper<int> x, ReceiverErrorEvent y)
            {
                if (x is null)
                {
                    throw new ArgumentNullException(nameof(x));
                }

                if (y is null)
                {
                    throw new ArgumentNullException(nameof(y));
                }

                x.Value = ReceiverErrorEventCalcHashCode(y);
            }
        }

        /// <summary>
        /// Carries one comparison through the visitor: Source is set before the visit and Result is
        /// written during it.
        /// </summary>
        private sealed class EqualityContext
        {
            /// <summary>
            /// The event being compared against the visited one.
            /// </summary>
            public Event Source { get; set; }

            /// <summary>
            /// Set by the Visit overload that matches the visited event's type.
            /// </summary>
            public bool Result { get; set; }
        }

        /// <summary>
        /// Unlike Equals, throws ArgumentNullException for a null event instead of returning a
        /// value.
        /// </summary>
        public int GetHashCode(Event x)
        {
            if (x is null) {
                throw new ArgumentNullException(nameof(x));
            }

            // A fresh visitor and wrapper per call keep hash computations independent of each
            // other.
            var visitor = new ComparerVisitor();
            var result = new ContextWrapper<int> 
            {
                Value = 0
            };

            // Dispatch selects the ContextWrapper<int> overload for x's runtime type, which stores
            // the type-specific hash in the wrapper.
            x.AcceptVisitor(result, visitor);

            // Falls back to 0 when the wrapper reports no value, which happens only if no Visit
            // overload set one.
            return result.HasValue ? result.Value.Value : 0;
        }
    }
}
