/*
 * Keeps, for each of many service operations, a delegate field holding the handlers callers have
 * registered for that operation's completion, and offers a paired Add and Remove method for each
 * field that changes it without taking a lock. Every method follows the same three steps: read the
 * field, build a new delegate with Delegate.Combine or Delegate.Remove, and publish it with
 * Interlocked.CompareExchange, retrying whenever another thread changed the field in between. Each
 * pair touches only its own field, so fields never contend with one another. Add and Remove may be
 * called in any order and from any thread.
 */
namespace Ellavan.AuditCore.ReportServerTool.ReportService2010 {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    public sealed partial class ReportServerSoapClient : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Invocation list for the CreateLinkedItem completion. It starts null, grows through
        /// AddCreateLinkedItemCompleted and shrinks through RemoveCreateLinkedItemCompleted, and
        /// each change swaps in a whole new delegate rather than editing this one.
        /// </summary>
        private CreateLinkedItemCompletedEventHandler createLinkedItemHandler;

        /// <summary>
        /// Handlers for the CreateReportEditSession completion, replaced as a unit by its Add and
        /// Remove methods; the field becomes null again once the last registered handler has been
        /// removed.
        /// </summary>
        private CreateReportEditSessionCompletedEventHandler createReportEditSessionHandler;

        /// <summary>
        /// Handler list for the GenerateModel completion. A copy of this field stays a stable
        /// delegate, because updates publish a fresh instance instead of changing the old one.
        /// </summary>
        private GenerateModelCompletedEventHandler generateModelCompletedHandler;

        /// <summary>
        /// Registered handlers for the GetItemDataSourcePrompts completion, kept up to date by its
        /// Add and Remove methods with compare-and-swap.
        /// </summary>
        private GetItemDataSourcePromptsCompletedEventHandler getItemDataSourcePromptsCompletedHandler;

        /// <summary>
        /// Handler list for the GetItemHistoryOptions completion. The first pair of methods below
        /// carries the detailed notes on the update scheme that every other pair repeats for its
        /// own field.
        /// </summary>
        private GetItemHistoryOptionsCompletedEventHandler getItemHistoryOptionsHandler;

        /// <summary>
        /// GetItemLink completion handlers. Null means nothing is registered, and Delegate.Combine
        /// treats that null as an empty list when the first handler arrives.
        /// </summary>
        private GetItemLinkCompletedEventHandler getItemLinkHandler;

        /// <summary>
        /// Combined handlers for the GetModelItemPermissions completion, updated without locks by
        /// its Add and Remove methods.
        /// </summary>
        private GetModelItemPermissionsCompletedEventHandler getModelItemPermissionsCompletedHandler;

        /// <summary>
        /// GetModelItemPolicies completion handlers. The field can hold the same handler more than
        /// once if it is added repeatedly, since Combine does not check for duplicates.
        /// </summary>
        private GetModelItemPoliciesCompletedEventHandler getModelItemPoliciesCompletedHandler;

        /// <summary>
        /// GetPolicies completion handlers, changed as whole-delegate swaps by
        /// AddGetPoliciesCompleted and RemoveGetPoliciesCompleted.
        /// </summary>
        private GetPoliciesCompletedEventHandler getPoliciesCompletedHandler;

        /// <summary>
        /// GetSubscriptionProperties completion handlers. This list is kept apart from
        /// setSubscriptionPropertiesHandler, so a handler added to one is not part of the other.
        /// </summary>
        private GetSubscriptionPropertiesCompletedEventHandler getSubscriptionPropertiesHandler;

        /// <summary>
        /// ListItemTypes completion handlers. The order of the invocation list follows the order in
        /// which AddListItemTypesCompleted swaps succeeded.
        /// </summary>
        private ListItemTypesCompletedEventHandler listItemTypesHandler;

        /// <summary>
        /// ListMimeTypes completion handlers, null until the first successful add and again after
        /// the last one is removed.
        /// </summary>
        private ListMimeTypesCompletedEventHandler listMimeTypesHandler;

        /// <summary>
        /// ListTasks completion handlers, maintained by AddListTasksCompleted and
        /// RemoveListTasksCompleted.
        /// </summary>
        private ListTasksCompletedEventHandler listTasksCompletedHandler;

        /// <summary>
        /// SetItemHistoryOptions completion handlers. This field is independent of
        /// getItemHistoryOptionsHandler, and its retry loop never waits on the other field's loop.
        /// </summary>
        private SetItemHistoryOptionsCompletedEventHandler setItemHistoryOptionsHandler;

        /// <summary>
        /// SetItemLink completion handlers. A failed compare-and-swap on this field does not
        /// disturb any other field.
        /// </summary>
        private SetItemLinkCompletedEventHandler setItemLinkHandler;

        /// <summary>
        /// SetModelItemPolicies completion handlers, swapped in whole by its Add and Remove
        /// methods.
        /// </summary>
        private SetModelItemPoliciesCompletedEventHandler setModelItemPoliciesCompletedHandler;

        /// <summary>
        /// SetPolicies completion handlers. Removing a handler that was never added leaves the
        /// field's reference unchanged.
        /// </summary>
        private SetPoliciesCompletedEventHandler setPoliciesCompletedHandler;

        /// <summary>
        /// SetSubscriptionProperties completion handlers, updated through the same read, build and
        /// swap loop as the other fields.
        /// </summary>
        private SetSubscriptionPropertiesCompletedEventHandler setSubscriptionPropertiesHandler;

        /// <summary>
        /// Adds handler to the GetItemHistoryOptions list without a lock: it reads the field,
        /// builds the combined delegate, and publishes it only if the field still holds what was
        /// read. Example: the field holds A and a caller adds B while another thread turns A into
        /// A+C. The swap returns A+C, which differs from A, so the loop rebuilds A+C+B and tries
        /// again.
        /// </summary>
        public void AddGetItemHistoryOptionsCompleted(GetItemHistoryOptionsCompletedEventHandler handler) {
            // The field is read once before the loop. Later passes reuse the value CompareExchange
            // returned instead of reading the field again.
            GetItemHistoryOptionsCompletedEventHandler current = getItemHistoryOptionsHandler;
            GetItemHistoryOptionsCompletedEventHandler expected;
            // Each pass takes the latest observed value as the expected one, so the new delegate
            // is always built from the list the swap will compare against.
            do {
                expected = current;
                // Combine never alters expected; it returns a new delegate with handler appended
                // at the end. Combine(null, B) gives B and Combine(A, null) gives A, so passing a
                // null handler changes nothing.
                GetItemHistoryOptionsCompletedEventHandler updated = (GetItemHistoryOptionsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                // This writes updated only if the field still references expected, and returns
                // whatever the field held at that moment. The (object) casts in the loop test
                // compare references, as CompareExchange itself does, rather than using the
                // delegate equality operator, which compares invocation lists.
                current = System.Threading.Interlocked.CompareExchange(ref getItemHistoryOptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Takes handler out of the GetItemHistoryOptions list with the same retry loop as the add.
        /// Delegate.Remove drops the last occurrence of handler, so a handler added twice needs two
        /// removals, and removing the only handler leaves the field null.
        /// </summary>
        public void RemoveGetItemHistoryOptionsCompleted(GetItemHistoryOptionsCompletedEventHandler handler) {
            // A stale read here does no harm: the swap fails and hands back the current value for
            // the next pass.
            GetItemHistoryOptionsCompletedEventHandler current = getItemHistoryOptionsHandler;
            GetItemHistoryOptionsCompletedEventHandler expected;
            do {
                expected = current;
                // If handler is not in the list, Remove returns expected itself. The swap then
                // writes back the same reference, and the loop ends after one pass with nothing
                // changed.
                GetItemHistoryOptionsCompletedEventHandler updated = (GetItemHistoryOptionsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemHistoryOptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Appends handler to the SetItemHistoryOptions list. When this thread loses a race, the
        /// loop repeats with the value the winning thread wrote, so neither thread's handler is
        /// dropped.
        /// </summary>
        public void AddSetItemHistoryOptionsCompleted(SetItemHistoryOptionsCompletedEventHandler handler) {
            SetItemHistoryOptionsCompletedEventHandler current = setItemHistoryOptionsHandler;
            SetItemHistoryOptionsCompletedEventHandler expected;
            do {
                expected = current;
                SetItemHistoryOptionsCompletedEventHandler updated = (SetItemHistoryOptionsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setItemHistoryOptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes handler from the SetItemHistoryOptions list. A concurrent add on the same field
        /// makes this pass retry, and the removal is then applied to the list that already includes
        /// the other thread's handler.
        /// </summary>
        public void RemoveSetItemHistoryOptionsCompleted(SetItemHistoryOptionsCompletedEventHandler handler) {
            SetItemHistoryOptionsCompletedEventHandler current = setItemHistoryOptionsHandler;
            SetItemHistoryOptionsCompletedEventHandler expected;
            do {
                expected = current;
                SetItemHistoryOptionsCompletedEventHandler updated = (SetItemHistoryOptionsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setItemHistoryOptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Registers handler for the CreateReportEditSession completion. Each successful pass
        /// publishes a new delegate, so a copy of the field taken earlier still holds the old list
        /// without the new handler.
        /// </summary>
        public void AddCreateReportEditSessionCompleted(CreateReportEditSessionCompletedEventHandler handler) {
            CreateReportEditSessionCompletedEventHandler current = createReportEditSessionHandler;
            CreateReportEditSessionCompletedEventHandler expected;
            do {
                expected = current;
                CreateReportEditSessionCompletedEventHandler updated = (CreateReportEditSessionCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createReportEditSessionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Unregisters handler from the CreateReportEditSession completion. When the list held only
        /// handler, Delegate.Remove returns null and the field goes back to its empty state.
        /// </summary>
        public void RemoveCreateReportEditSessionCompleted(CreateReportEditSessionCompletedEventHandler handler) {
            CreateReportEditSessionCompletedEventHandler current = createReportEditSessionHandler;
            CreateReportEditSessionCompletedEventHandler expected;
            do {
                expected = current;
                CreateReportEditSessionCompletedEventHandler updated = (CreateReportEditSessionCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createReportEditSessionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to the CreateLinkedItem list. Example: with the list A+B, adding A again gives
        /// A+B+A; the duplicate is kept because Combine does no membership check.
        /// </summary>
        public void AddCreateLinkedItemCompleted(CreateLinkedItemCompletedEventHandler handler) {
            CreateLinkedItemCompletedEventHandler current = createLinkedItemHandler;
            CreateLinkedItemCompletedEventHandler expected;
            do {
                expected = current;
                CreateLinkedItemCompletedEventHandler updated = (CreateLinkedItemCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createLinkedItemHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from the CreateLinkedItem list. Continuing the example A+B+A, removing A takes
        /// the trailing A and leaves A+B, and a second removal of A leaves B.
        /// </summary>
        public void RemoveCreateLinkedItemCompleted(CreateLinkedItemCompletedEventHandler handler) {
            CreateLinkedItemCompletedEventHandler current = createLinkedItemHandler;
            CreateLinkedItemCompletedEventHandler expected;
            do {
                expected = current;
                CreateLinkedItemCompletedEventHandler updated = (CreateLinkedItemCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createLinkedItemHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds handler to the SetItemLink list. The loop ends as soon as CompareExchange returns
        /// the same reference it was told to expect.
        /// </summary>
        public void AddSetItemLinkCompleted(SetItemLinkCompletedEventHandler handler) {
            SetItemLinkCompletedEventHandler current = setItemLinkHandler;
            SetItemLinkCompletedEventHandler expected;
            do {
                expected = current;
                SetItemLinkCompletedEventHandler updated = (SetItemLinkCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setItemLinkHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes handler from the SetItemLink list. If handler is itself a multicast delegate
        /// such as A+B, it is removed only where A followed directly by B appears in the list; a
        /// list A+C+B is left unchanged.
        /// </summary>
        public void RemoveSetItemLinkCompleted(SetItemLinkCompletedEventHandler handler) {
            SetItemLinkCompletedEventHandler current = setItemLinkHandler;
            SetItemLinkCompletedEventHandler expected;
            do {
                expected = current;
                SetItemLinkCompletedEventHandler updated = (SetItemLinkCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setItemLinkHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds handler to the GetItemLink list. Without contention the loop runs once: read,
        /// combine, swap, and the returned value matches the value read.
        /// </summary>
        public void AddGetItemLinkCompleted(GetItemLinkCompletedEventHandler handler) {
            GetItemLinkCompletedEventHandler current = getItemLinkHandler;
            GetItemLinkCompletedEventHandler expected;
            do {
                expected = current;
                GetItemLinkCompletedEventHandler updated = (GetItemLinkCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemLinkHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes handler from the GetItemLink list. Matching uses delegate equality (same target
        /// and method), so a new delegate over the same object and method counts as the one
        /// registered.
        /// </summary>
        public void RemoveGetItemLinkCompleted(GetItemLinkCompletedEventHandler handler) {
            GetItemLinkCompletedEventHandler current = getItemLinkHandler;
            GetItemLinkCompletedEventHandler expected;
            do {
                expected = current;
                GetItemLinkCompletedEventHandler updated = (GetItemLinkCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemLinkHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds handler to the ListMimeTypes list. The cast back to the handler type holds because
        /// combining two delegates of this type yields that same type.
        /// </summary>
        public void AddListMimeTypesCompleted(ListMimeTypesCompletedEventHandler handler) {
            ListMimeTypesCompletedEventHandler current = listMimeTypesHandler;
            ListMimeTypesCompletedEventHandler expected;
            do {
                expected = current;
                ListMimeTypesCompletedEventHandler updated = (ListMimeTypesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listMimeTypesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes handler from the ListMimeTypes list. The cast also accepts null, which is the
        /// result when the list becomes empty.
        /// </summary>
        public void RemoveListMimeTypesCompleted(ListMimeTypesCompletedEventHandler handler) {
            ListMimeTypesCompletedEventHandler current = listMimeTypesHandler;
            ListMimeTypesCompletedEventHandler expected;
            do {
                expected = current;
                ListMimeTypesCompletedEventHandler updated = (ListMimeTypesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listMimeTypesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to the ListItemTypes list. Under heavy contention a thread may loop several times,
        /// but each failed swap means another thread's write went through first, so progress is
        /// made overall.
        /// </summary>
        public void AddListItemTypesCompleted(ListItemTypesCompletedEventHandler handler) {
            ListItemTypesCompletedEventHandler current = listItemTypesHandler;
            ListItemTypesCompletedEventHandler expected;
            do {
                expected = current;
                ListItemTypesCompletedEventHandler updated = (ListItemTypesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listItemTypesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from the ListItemTypes list. Handlers that remain keep their relative order, for
        /// example A+B+C minus B gives A+C.
        /// </summary>
        public void RemoveListItemTypesCompleted(ListItemTypesCompletedEventHandler handler) {
            ListItemTypesCompletedEventHandler current = listItemTypesHandler;
            ListItemTypesCompletedEventHandler expected;
            do {
                expected = current;
                ListItemTypesCompletedEventHandler updated = (ListItemTypesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listItemTypesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to the SetSubscriptionProperties list. Appending keeps registration order, so
        /// handlers added earlier come first in the invocation list.
        /// </summary>
        public void AddSetSubscriptionPropertiesCompleted(SetSubscriptionPropertiesCompletedEventHandler handler) {
            SetSubscriptionPropertiesCompletedEventHandler current = setSubscriptionPropertiesHandler;
            SetSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                SetSubscriptionPropertiesCompletedEventHandler updated = (SetSubscriptionPropertiesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from the SetSubscriptionProperties list. Passing null makes Delegate.Remove
        /// return the current list, which leaves the field as it was.
        /// </summary>
        public void RemoveSetSubscriptionPropertiesCompleted(SetSubscriptionPropertiesCompletedEventHandler handler) {
            SetSubscriptionPropertiesCompletedEventHandler current = setSubscriptionPropertiesHandler;
            SetSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                SetSubscriptionPropertiesCompletedEventHandler updated = (SetSubscriptionPropertiesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to the GetSubscriptionProperties list. It shares no state with the
        /// SetSubscriptionProperties methods above, only the same scheme.
        /// </summary>
        public void AddGetSubscriptionPropertiesCompleted(GetSubscriptionPropertiesCompletedEventHandler handler) {
            GetSubscriptionPropertiesCompletedEventHandler current = getSubscriptionPropertiesHandler;
            GetSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                GetSubscriptionPropertiesCompletedEventHandler updated = (GetSubscriptionPropertiesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from the GetSubscriptionProperties list. The retry test uses reference identity,
        /// so a different delegate with an equal list still counts as a change and forces another
        /// pass.
        /// </summary>
        public void RemoveGetSubscriptionPropertiesCompleted(GetSubscriptionPropertiesCompletedEventHandler handler) {
            GetSubscriptionPropertiesCompletedEventHandler current = getSubscriptionPropertiesHandler;
            GetSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                GetSubscriptionPropertiesCompletedEventHandler updated = (GetSubscriptionPropertiesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to the setDataDrivenSubscriptionPropertiesHandler list. This field is separate from
        /// setSubscriptionPropertiesHandler, and handlers are never shared between the two.
        /// </summary>
        public void AddSetDataDrivenSubscriptionPropertiesCompleted(SetDataDrivenSubscriptionPropertiesCompletedEventHandler handler) {
            SetDataDrivenSubscriptionPropertiesCompletedEventHandler current = setDataDrivenSubscriptionPropertiesHandler;
            SetDataDrivenSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                SetDataDrivenSubscriptionPropertiesCompletedEventHandler updated = (SetDataDrivenSubscriptionPropertiesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setDataDrivenSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from the setDataDrivenSubscriptionPropertiesHandler list. Removing from a null
        /// field yields null, and swapping null for null ends the loop at once.
        /// </summary>
        public void RemoveSetDataDrivenSubscriptionPropertiesCompleted(SetDataDrivenSubscriptionPropertiesCompletedEventHandler handler) {
            SetDataDrivenSubscriptionPropertiesCompletedEventHandler current = setDataDrivenSubscriptionPropertiesHandler;
            SetDataDrivenSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                SetDataDrivenSubscriptionPropertiesCompletedEventHandler updated = (SetDataDrivenSubscriptionPropertiesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setDataDrivenSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to the getDataDrivenSubscriptionPropertiesHandler list with the combine-and-swap
        /// loop. A null field plus handler H becomes H.
        /// </summary>
        public void AddGetDataDrivenSubscriptionPropertiesCompleted(GetDataDrivenSubscriptionPropertiesCompletedEventHandler handler) {
            GetDataDrivenSubscriptionPropertiesCompletedEventHandler current = getDataDrivenSubscriptionPropertiesHandler;
            GetDataDrivenSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                GetDataDrivenSubscriptionPropertiesCompletedEventHandler updated = (GetDataDrivenSubscriptionPropertiesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getDataDrivenSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from the getDataDrivenSubscriptionPropertiesHandler list. Concurrent removals of
        /// different handlers run one after the other through retries, each applied to the result
        /// of the other.
        /// </summary>
        public void RemoveGetDataDrivenSubscriptionPropertiesCompleted(GetDataDrivenSubscriptionPropertiesCompletedEventHandler handler) {
            GetDataDrivenSubscriptionPropertiesCompletedEventHandler current = getDataDrivenSubscriptionPropertiesHandler;
            GetDataDrivenSubscriptionPropertiesCompletedEventHandler expected;
            do {
                expected = current;
                GetDataDrivenSubscriptionPropertiesCompletedEventHandler updated = (GetDataDrivenSubscriptionPropertiesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getDataDrivenSubscriptionPropertiesHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to deleteSubscriptionHandler. A handler added here stays in the list until a
        /// matching RemoveDeleteSubscriptionCompleted call takes it out.
        /// </summary>
        public void AddDeleteSubscriptionCompleted(DeleteSubscriptionCompletedEventHandler handler) {
            DeleteSubscriptionCompletedEventHandler current = deleteSubscriptionHandler;
            DeleteSubscriptionCompletedEventHandler expected;
            do {
                expected = current;
                DeleteSubscriptionCompletedEventHandler updated = (DeleteSubscriptionCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref deleteSubscriptionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from deleteSubscriptionHandler. A lost race costs one more Delegate.Remove call
        /// on the newer list and never loses an update.
        /// </summary>
        public void RemoveDeleteSubscriptionCompleted(DeleteSubscriptionCompletedEventHandler handler) {
            DeleteSubscriptionCompletedEventHandler current = deleteSubscriptionHandler;
            DeleteSubscriptionCompletedEventHandler expected;
            do {
                expected = current;
                DeleteSubscriptionCompletedEventHandler updated = (DeleteSubscriptionCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref deleteSubscriptionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to createSubscriptionHandler. The data-driven create list has its own field and
        /// methods just below.
        /// </summary>
        public void AddCreateSubscriptionCompleted(CreateSubscriptionCompletedEventHandler handler) {
            CreateSubscriptionCompletedEventHandler current = createSubscriptionHandler;
            CreateSubscriptionCompletedEventHandler expected;
            do {
                expected = current;
                CreateSubscriptionCompletedEventHandler updated = (CreateSubscriptionCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createSubscriptionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from createSubscriptionHandler, using the same read, remove and compare-and-swap
        /// loop as the add.
        /// </summary>
        public void RemoveCreateSubscriptionCompleted(CreateSubscriptionCompletedEventHandler handler) {
            CreateSubscriptionCompletedEventHandler current = createSubscriptionHandler;
            CreateSubscriptionCompletedEventHandler expected;
            do {
                expected = current;
                CreateSubscriptionCompletedEventHandler updated = (CreateSubscriptionCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createSubscriptionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to createDataDrivenSubscriptionHandler. Example: a field holding null and a handler
        /// H becomes exactly H after one pass.
        /// </summary>
        public void AddCreateDataDrivenSubscriptionCompleted(CreateDataDrivenSubscriptionCompletedEventHandler handler) {
            CreateDataDrivenSubscriptionCompletedEventHandler current = createDataDrivenSubscriptionHandler;
            CreateDataDrivenSubscriptionCompletedEventHandler expected;
            do {
                expected = current;
                CreateDataDrivenSubscriptionCompletedEventHandler updated = (CreateDataDrivenSubscriptionCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createDataDrivenSubscriptionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from createDataDrivenSubscriptionHandler. A field holding H with handler H
        /// becomes null; a field holding H with handler K stays H.
        /// </summary>
        public void RemoveCreateDataDrivenSubscriptionCompleted(CreateDataDrivenSubscriptionCompletedEventHandler handler) {
            CreateDataDrivenSubscriptionCompletedEventHandler current = createDataDrivenSubscriptionHandler;
            CreateDataDrivenSubscriptionCompletedEventHandler expected;
            do {
                expected = current;
                CreateDataDrivenSubscriptionCompletedEventHandler updated = (CreateDataDrivenSubscriptionCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createDataDrivenSubscriptionHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getExtensionSettingsHandler. The new delegate is built before each swap attempt,
        /// so this work is repeated on every retry.
        /// </summary>
        public void AddGetExtensionSettingsCompleted(GetExtensionSettingsCompletedEventHandler handler) {
            GetExtensionSettingsCompletedEventHandler current = getExtensionSettingsHandler;
            GetExtensionSettingsCompletedEventHandler expected;
            do {
                expected = current;
                GetExtensionSettingsCompletedEventHandler updated = (GetExtensionSettingsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getExtensionSettingsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getExtensionSettingsHandler. A handler missing from the list is not treated
        /// as an error, and the method returns normally.
        /// </summary>
        public void RemoveGetExtensionSettingsCompleted(GetExtensionSettingsCompletedEventHandler handler) {
            GetExtensionSettingsCompletedEventHandler current = getExtensionSettingsHandler;
            GetExtensionSettingsCompletedEventHandler expected;
            do {
                expected = current;
                GetExtensionSettingsCompletedEventHandler updated = (GetExtensionSettingsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getExtensionSettingsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to validateExtensionSettingsHandler, using Combine and then compare-and-swap until
        /// the field is unchanged between the read and the write.
        /// </summary>
        public void AddValidateExtensionSettingsCompleted(ValidateExtensionSettingsCompletedEventHandler handler) {
            ValidateExtensionSettingsCompletedEventHandler current = validateExtensionSettingsHandler;
            ValidateExtensionSettingsCompletedEventHandler expected;
            do {
                expected = current;
                ValidateExtensionSettingsCompletedEventHandler updated = (ValidateExtensionSettingsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref validateExtensionSettingsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from validateExtensionSettingsHandler. The method returns nothing, so a caller
        /// cannot tell whether handler was found.
        /// </summary>
        public void RemoveValidateExtensionSettingsCompleted(ValidateExtensionSettingsCompletedEventHandler handler) {
            ValidateExtensionSettingsCompletedEventHandler current = validateExtensionSettingsHandler;
            ValidateExtensionSettingsCompletedEventHandler expected;
            do {
                expected = current;
                ValidateExtensionSettingsCompletedEventHandler updated = (ValidateExtensionSettingsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref validateExtensionSettingsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to listSubscriptionsHandler. This list is separate from the ListMySubscriptions and
        /// ListSubscriptionsUsingDataSource lists that follow.
        /// </summary>
        public void AddListSubscriptionsCompleted(ListSubscriptionsCompletedEventHandler handler) {
            ListSubscriptionsCompletedEventHandler current = listSubscriptionsHandler;
            ListSubscriptionsCompletedEventHandler expected;
            do {
                expected = current;
                ListSubscriptionsCompletedEventHandler updated = (ListSubscriptionsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listSubscriptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from listSubscriptionsHandler. The loop exits once the field still holds the
        /// value the shorter list was built from.
        /// </summary>
        public void RemoveListSubscriptionsCompleted(ListSubscriptionsCompletedEventHandler handler) {
            ListSubscriptionsCompletedEventHandler current = listSubscriptionsHandler;
            ListSubscriptionsCompletedEventHandler expected;
            do {
                expected = current;
                ListSubscriptionsCompletedEventHandler updated = (ListSubscriptionsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listSubscriptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to listMySubscriptionsHandler. Registering the same handler here and on
        /// listSubscriptionsHandler gives two independent entries.
        /// </summary>
        public void AddListMySubscriptionsCompleted(ListMySubscriptionsCompletedEventHandler handler) {
            ListMySubscriptionsCompletedEventHandler current = listMySubscriptionsHandler;
            ListMySubscriptionsCompletedEventHandler expected;
            do {
                expected = current;
                ListMySubscriptionsCompletedEventHandler updated = (ListMySubscriptionsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listMySubscriptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from listMySubscriptionsHandler. It leaves listSubscriptionsHandler untouched
        /// even when the same handler is registered there.
        /// </summary>
        public void RemoveListMySubscriptionsCompleted(ListMySubscriptionsCompletedEventHandler handler) {
            ListMySubscriptionsCompletedEventHandler current = listMySubscriptionsHandler;
            ListMySubscriptionsCompletedEventHandler expected;
            do {
                expected = current;
                ListMySubscriptionsCompletedEventHandler updated = (ListMySubscriptionsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listMySubscriptionsHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to listSubscriptionsUsingDataSourceHandler, appending handler to whatever list the
        /// field holds when the swap succeeds.
        /// </summary>
        public void AddListSubscriptionsUsingDataSourceCompleted(ListSubscriptionsUsingDataSourceCompletedEventHandler handler) {
            ListSubscriptionsUsingDataSourceCompletedEventHandler current = listSubscriptionsUsingDataSourceHandler;
            ListSubscriptionsUsingDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                ListSubscriptionsUsingDataSourceCompletedEventHandler updated = (ListSubscriptionsUsingDataSourceCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listSubscriptionsUsingDataSourceHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from listSubscriptionsUsingDataSourceHandler. An empty result is stored as null,
        /// not as an empty delegate.
        /// </summary>
        public void RemoveListSubscriptionsUsingDataSourceCompleted(ListSubscriptionsUsingDataSourceCompletedEventHandler handler) {
            ListSubscriptionsUsingDataSourceCompletedEventHandler current = listSubscriptionsUsingDataSourceHandler;
            ListSubscriptionsUsingDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                ListSubscriptionsUsingDataSourceCompletedEventHandler updated = (ListSubscriptionsUsingDataSourceCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listSubscriptionsUsingDataSourceHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to changeSubscriptionOwnerHandler. Unlike the fields around it, this one has the
        /// OperationCompletedHandler delegate type, so the handler argument, the Combine result and
        /// the cast all use that type.
        /// </summary>
        public void AddChangeSubscriptionOwnerCompleted(OperationCompletedHandler handler) {
            OperationCompletedHandler current = changeSubscriptionOwnerHandler;
            OperationCompletedHandler expected;
            do {
                expected = current;
                OperationCompletedHandler updated = (OperationCompletedHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref changeSubscriptionOwnerHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from changeSubscriptionOwnerHandler. The handler must be an
        /// OperationCompletedHandler, the same type the field stores.
        /// </summary>
        public void RemoveChangeSubscriptionOwnerCompleted(OperationCompletedHandler handler) {
            OperationCompletedHandler current = changeSubscriptionOwnerHandler;
            OperationCompletedHandler expected;
            do {
                expected = current;
                OperationCompletedHandler updated = (OperationCompletedHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref changeSubscriptionOwnerHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to createDataSourceHandler. Delegates are immutable, so the delegate passed in is
        /// not modified; the new list only refers to it.
        /// </summary>
        public void AddCreateDataSourceCompleted(CreateDataSourceCompletedEventHandler handler) {
            CreateDataSourceCompletedEventHandler current = createDataSourceHandler;
            CreateDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                CreateDataSourceCompletedEventHandler updated = (CreateDataSourceCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createDataSourceHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from createDataSourceHandler. The caller's delegate instance is left as it is;
        /// only the field's reference changes.
        /// </summary>
        public void RemoveCreateDataSourceCompleted(CreateDataSourceCompletedEventHandler handler) {
            CreateDataSourceCompletedEventHandler current = createDataSourceHandler;
            CreateDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                CreateDataSourceCompletedEventHandler updated = (CreateDataSourceCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createDataSourceHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to prepareQueryHandler, using the read, combine and swap loop.
        /// </summary>
        public void AddPrepareQueryCompleted(PrepareQueryCompletedEventHandler handler) {
            PrepareQueryCompletedEventHandler current = prepareQueryHandler;
            PrepareQueryCompletedEventHandler expected;
            do {
                expected = current;
                PrepareQueryCompletedEventHandler updated = (PrepareQueryCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref prepareQueryHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from prepareQueryHandler. Repeated calls with the same handler take out one
        /// occurrence each until none remain; after that further calls change nothing.
        /// </summary>
        public void RemovePrepareQueryCompleted(PrepareQueryCompletedEventHandler handler) {
            PrepareQueryCompletedEventHandler current = prepareQueryHandler;
            PrepareQueryCompletedEventHandler expected;
            do {
                expected = current;
                PrepareQueryCompletedEventHandler updated = (PrepareQueryCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref prepareQueryHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to enableDataSourceCompletedHandler. This field is independent of the disable list
        /// below, so threads updating both at once never force each other to retry.
        /// </summary>
        public void AddEnableDataSourceCompleted(EnableDataSourceCompletedEventHandler handler) {
            EnableDataSourceCompletedEventHandler current = enableDataSourceCompletedHandler;
            EnableDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                EnableDataSourceCompletedEventHandler updated = (EnableDataSourceCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref enableDataSourceCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from enableDataSourceCompletedHandler, running Delegate.Remove inside the
        /// compare-and-swap loop.
        /// </summary>
        public void RemoveEnableDataSourceCompleted(EnableDataSourceCompletedEventHandler handler) {
            EnableDataSourceCompletedEventHandler current = enableDataSourceCompletedHandler;
            EnableDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                EnableDataSourceCompletedEventHandler updated = (EnableDataSourceCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref enableDataSourceCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to disableDataSourceCompletedHandler. Example: starting from null, adding D1 and
        /// then D2 leaves D1+D2.
        /// </summary>
        public void AddDisableDataSourceCompleted(DisableDataSourceCompletedEventHandler handler) {
            DisableDataSourceCompletedEventHandler current = disableDataSourceCompletedHandler;
            DisableDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                DisableDataSourceCompletedEventHandler updated = (DisableDataSourceCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref disableDataSourceCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from disableDataSourceCompletedHandler. From D1+D2, removing D1 leaves D2, and
        /// then removing D2 leaves null.
        /// </summary>
        public void RemoveDisableDataSourceCompleted(DisableDataSourceCompletedEventHandler handler) {
            DisableDataSourceCompletedEventHandler current = disableDataSourceCompletedHandler;
            DisableDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                DisableDataSourceCompletedEventHandler updated = (DisableDataSourceCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref disableDataSourceCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to setDataSourceContentsCompletedHandler. The swap publishes the new list in one
        /// reference write, so a reader sees either the old list or the new one.
        /// </summary>
        public void AddSetDataSourceContentsCompleted(SetDataSourceContentsCompletedEventHandler handler) {
            SetDataSourceContentsCompletedEventHandler current = setDataSourceContentsCompletedHandler;
            SetDataSourceContentsCompletedEventHandler expected;
            do {
                expected = current;
                SetDataSourceContentsCompletedEventHandler updated = (SetDataSourceContentsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setDataSourceContentsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from setDataSourceContentsCompletedHandler, publishing the shorter list in the
        /// same single reference write.
        /// </summary>
        public void RemoveSetDataSourceContentsCompleted(SetDataSourceContentsCompletedEventHandler handler) {
            SetDataSourceContentsCompletedEventHandler current = setDataSourceContentsCompletedHandler;
            SetDataSourceContentsCompletedEventHandler expected;
            do {
                expected = current;
                SetDataSourceContentsCompletedEventHandler updated = (SetDataSourceContentsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setDataSourceContentsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getDataSourceContentsCompletedHandler. This list is separate from the
        /// SetDataSourceContents list above.
        /// </summary>
        public void AddGetDataSourceContentsCompleted(GetDataSourceContentsCompletedEventHandler handler) {
            GetDataSourceContentsCompletedEventHandler current = getDataSourceContentsCompletedHandler;
            GetDataSourceContentsCompletedEventHandler expected;
            do {
                expected = current;
                GetDataSourceContentsCompletedEventHandler updated = (GetDataSourceContentsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getDataSourceContentsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getDataSourceContentsCompletedHandler. Handlers registered on other fields
        /// are unaffected, even if they are equal to handler.
        /// </summary>
        public void RemoveGetDataSourceContentsCompleted(GetDataSourceContentsCompletedEventHandler handler) {
            GetDataSourceContentsCompletedEventHandler current = getDataSourceContentsCompletedHandler;
            GetDataSourceContentsCompletedEventHandler expected;
            do {
                expected = current;
                GetDataSourceContentsCompletedEventHandler updated = (GetDataSourceContentsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getDataSourceContentsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to listDatabaseCredentialRetrievalOptionsCompletedHandler, combining and swapping
        /// until no other thread wrote the field between the read and the write.
        /// </summary>
        public void AddListDatabaseCredentialRetrievalOptionsCompleted(ListDatabaseCredentialRetrievalOptionsCompletedEventHandler handler) {
            ListDatabaseCredentialRetrievalOptionsCompletedEventHandler current = listDatabaseCredentialRetrievalOptionsCompletedHandler;
            ListDatabaseCredentialRetrievalOptionsCompletedEventHandler expected;
            do {
                expected = current;
                ListDatabaseCredentialRetrievalOptionsCompletedEventHandler updated = (ListDatabaseCredentialRetrievalOptionsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listDatabaseCredentialRetrievalOptionsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from listDatabaseCredentialRetrievalOptionsCompletedHandler. A handler that does
        /// not match any entry leaves the list as it is.
        /// </summary>
        public void RemoveListDatabaseCredentialRetrievalOptionsCompleted(ListDatabaseCredentialRetrievalOptionsCompletedEventHandler handler) {
            ListDatabaseCredentialRetrievalOptionsCompletedEventHandler current = listDatabaseCredentialRetrievalOptionsCompletedHandler;
            ListDatabaseCredentialRetrievalOptionsCompletedEventHandler expected;
            do {
                expected = current;
                ListDatabaseCredentialRetrievalOptionsCompletedEventHandler updated = (ListDatabaseCredentialRetrievalOptionsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listDatabaseCredentialRetrievalOptionsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to setItemDataSourcesCompletedHandler. The loop takes no lock, so contention shows
        /// up as extra passes rather than waiting.
        /// </summary>
        public void AddSetItemDataSourcesCompleted(SetItemDataSourcesCompletedEventHandler handler) {
            SetItemDataSourcesCompletedEventHandler current = setItemDataSourcesCompletedHandler;
            SetItemDataSourcesCompletedEventHandler expected;
            do {
                expected = current;
                SetItemDataSourcesCompletedEventHandler updated = (SetItemDataSourcesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setItemDataSourcesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from setItemDataSourcesCompletedHandler. Contention again costs extra passes
        /// rather than blocking the caller.
        /// </summary>
        public void RemoveSetItemDataSourcesCompleted(SetItemDataSourcesCompletedEventHandler handler) {
            SetItemDataSourcesCompletedEventHandler current = setItemDataSourcesCompletedHandler;
            SetItemDataSourcesCompletedEventHandler expected;
            do {
                expected = current;
                SetItemDataSourcesCompletedEventHandler updated = (SetItemDataSourcesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setItemDataSourcesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getItemDataSourcesCompletedHandler. Example: with the list S1, adding S2
        /// publishes a new S1+S2 and leaves the old S1 delegate unchanged.
        /// </summary>
        public void AddGetItemDataSourcesCompleted(GetItemDataSourcesCompletedEventHandler handler) {
            GetItemDataSourcesCompletedEventHandler current = getItemDataSourcesCompletedHandler;
            GetItemDataSourcesCompletedEventHandler expected;
            do {
                expected = current;
                GetItemDataSourcesCompletedEventHandler updated = (GetItemDataSourcesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemDataSourcesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getItemDataSourcesCompletedHandler. With S1+S2, removing S1 gives S2;
        /// removing S3 instead leaves S1+S2 as it was.
        /// </summary>
        public void RemoveGetItemDataSourcesCompleted(GetItemDataSourcesCompletedEventHandler handler) {
            GetItemDataSourcesCompletedEventHandler current = getItemDataSourcesCompletedHandler;
            GetItemDataSourcesCompletedEventHandler expected;
            do {
                expected = current;
                GetItemDataSourcesCompletedEventHandler updated = (GetItemDataSourcesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemDataSourcesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to testConnectForDataSourceDefinitionCompletedHandler. This field is separate from
        /// the item data source test list that follows.
        /// </summary>
        public void AddTestConnectForDataSourceDefinitionCompleted(TestConnectForDataSourceDefinitionCompletedEventHandler handler) {
            TestConnectForDataSourceDefinitionCompletedEventHandler current = testConnectForDataSourceDefinitionCompletedHandler;
            TestConnectForDataSourceDefinitionCompletedEventHandler expected;
            do {
                expected = current;
                TestConnectForDataSourceDefinitionCompletedEventHandler updated = (TestConnectForDataSourceDefinitionCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref testConnectForDataSourceDefinitionCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from testConnectForDataSourceDefinitionCompletedHandler. When it runs alone, the
        /// loop makes one pass; each concurrent write to the field adds one more pass.
        /// </summary>
        public void RemoveTestConnectForDataSourceDefinitionCompleted(TestConnectForDataSourceDefinitionCompletedEventHandler handler) {
            TestConnectForDataSourceDefinitionCompletedEventHandler current = testConnectForDataSourceDefinitionCompletedHandler;
            TestConnectForDataSourceDefinitionCompletedEventHandler expected;
            do {
                expected = current;
                TestConnectForDataSourceDefinitionCompletedEventHandler updated = (TestConnectForDataSourceDefinitionCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref testConnectForDataSourceDefinitionCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to testConnectForItemDataSourceCompletedHandler. Entries here are independent of
        /// the definition test list above.
        /// </summary>
        public void AddTestConnectForItemDataSourceCompleted(TestConnectForItemDataSourceCompletedEventHandler handler) {
            TestConnectForItemDataSourceCompletedEventHandler current = testConnectForItemDataSourceCompletedHandler;
            TestConnectForItemDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                TestConnectForItemDataSourceCompletedEventHandler updated = (TestConnectForItemDataSourceCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref testConnectForItemDataSourceCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from testConnectForItemDataSourceCompletedHandler, taking out only the last
        /// matching entry if handler was added more than once.
        /// </summary>
        public void RemoveTestConnectForItemDataSourceCompleted(TestConnectForItemDataSourceCompletedEventHandler handler) {
            TestConnectForItemDataSourceCompletedEventHandler current = testConnectForItemDataSourceCompletedHandler;
            TestConnectForItemDataSourceCompletedEventHandler expected;
            do {
                expected = current;
                TestConnectForItemDataSourceCompletedEventHandler updated = (TestConnectForItemDataSourceCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref testConnectForItemDataSourceCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to createRoleCompletedHandler. A null handler argument leaves the field's reference
        /// exactly as it was.
        /// </summary>
        public void AddCreateRoleCompleted(CreateRoleCompletedEventHandler handler) {
            CreateRoleCompletedEventHandler current = createRoleCompletedHandler;
            CreateRoleCompletedEventHandler expected;
            do {
                expected = current;
                CreateRoleCompletedEventHandler updated = (CreateRoleCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createRoleCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from createRoleCompletedHandler. When the list held only handler, the field
        /// returns to null.
        /// </summary>
        public void RemoveCreateRoleCompleted(CreateRoleCompletedEventHandler handler) {
            CreateRoleCompletedEventHandler current = createRoleCompletedHandler;
            CreateRoleCompletedEventHandler expected;
            do {
                expected = current;
                CreateRoleCompletedEventHandler updated = (CreateRoleCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref createRoleCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to setRolePropertiesCompletedHandler. The new handler goes after all handlers
        /// already in the list.
        /// </summary>
        public void AddSetRolePropertiesCompleted(SetRolePropertiesCompletedEventHandler handler) {
            SetRolePropertiesCompletedEventHandler current = setRolePropertiesCompletedHandler;
            SetRolePropertiesCompletedEventHandler expected;
            do {
                expected = current;
                SetRolePropertiesCompletedEventHandler updated = (SetRolePropertiesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setRolePropertiesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from setRolePropertiesCompletedHandler. If another thread adds a handler
        /// meanwhile, the retry removes handler from the list that includes the new entry.
        /// </summary>
        public void RemoveSetRolePropertiesCompleted(SetRolePropertiesCompletedEventHandler handler) {
            SetRolePropertiesCompletedEventHandler current = setRolePropertiesCompletedHandler;
            SetRolePropertiesCompletedEventHandler expected;
            do {
                expected = current;
                SetRolePropertiesCompletedEventHandler updated = (SetRolePropertiesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setRolePropertiesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getRolePropertiesCompletedHandler. This list is separate from the
        /// SetRoleProperties list just above.
        /// </summary>
        public void AddGetRolePropertiesCompleted(GetRolePropertiesCompletedEventHandler handler) {
            GetRolePropertiesCompletedEventHandler current = getRolePropertiesCompletedHandler;
            GetRolePropertiesCompletedEventHandler expected;
            do {
                expected = current;
                GetRolePropertiesCompletedEventHandler updated = (GetRolePropertiesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getRolePropertiesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getRolePropertiesCompletedHandler. A handler that was never added causes
        /// one pass that rewrites the same reference.
        /// </summary>
        public void RemoveGetRolePropertiesCompleted(GetRolePropertiesCompletedEventHandler handler) {
            GetRolePropertiesCompletedEventHandler current = getRolePropertiesCompletedHandler;
            GetRolePropertiesCompletedEventHandler expected;
            do {
                expected = current;
                GetRolePropertiesCompletedEventHandler updated = (GetRolePropertiesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getRolePropertiesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to deleteRoleCompletedHandler. Example: the list R plus handler R gives R+R, two
        /// entries of the same delegate.
        /// </summary>
        public void AddDeleteRoleCompleted(DeleteRoleCompletedEventHandler handler) {
            DeleteRoleCompletedEventHandler current = deleteRoleCompletedHandler;
            DeleteRoleCompletedEventHandler expected;
            do {
                expected = current;
                DeleteRoleCompletedEventHandler updated = (DeleteRoleCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref deleteRoleCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from deleteRoleCompletedHandler. From R+R, one removal leaves R and a second
        /// leaves null.
        /// </summary>
        public void RemoveDeleteRoleCompleted(DeleteRoleCompletedEventHandler handler) {
            DeleteRoleCompletedEventHandler current = deleteRoleCompletedHandler;
            DeleteRoleCompletedEventHandler expected;
            do {
                expected = current;
                DeleteRoleCompletedEventHandler updated = (DeleteRoleCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref deleteRoleCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to listRolesCompletedHandler. The combined delegate is published only if no other
        /// thread wrote the field since it was read.
        /// </summary>
        public void AddListRolesCompleted(ListRolesCompletedEventHandler handler) {
            ListRolesCompletedEventHandler current = listRolesCompletedHandler;
            ListRolesCompletedEventHandler expected;
            do {
                expected = current;
                ListRolesCompletedEventHandler updated = (ListRolesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listRolesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from listRolesCompletedHandler. Delegate equality decides which entry matches,
        /// not reference identity of the handler argument.
        /// </summary>
        public void RemoveListRolesCompleted(ListRolesCompletedEventHandler handler) {
            ListRolesCompletedEventHandler current = listRolesCompletedHandler;
            ListRolesCompletedEventHandler expected;
            do {
                expected = current;
                ListRolesCompletedEventHandler updated = (ListRolesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listRolesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to listTasksCompletedHandler. Each retry rebuilds the list from the value
        /// CompareExchange returned.
        /// </summary>
        public void AddListTasksCompleted(ListTasksCompletedEventHandler handler) {
            ListTasksCompletedEventHandler current = listTasksCompletedHandler;
            ListTasksCompletedEventHandler expected;
            do {
                expected = current;
                ListTasksCompletedEventHandler updated = (ListTasksCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listTasksCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from listTasksCompletedHandler. Handlers left in the list keep the order in
        /// which they were added.
        /// </summary>
        public void RemoveListTasksCompleted(ListTasksCompletedEventHandler handler) {
            ListTasksCompletedEventHandler current = listTasksCompletedHandler;
            ListTasksCompletedEventHandler expected;
            do {
                expected = current;
                ListTasksCompletedEventHandler updated = (ListTasksCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref listTasksCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to setPoliciesCompletedHandler. A null field and handler P give P after a single
        /// pass.
        /// </summary>
        public void AddSetPoliciesCompleted(SetPoliciesCompletedEventHandler handler) {
            SetPoliciesCompletedEventHandler current = setPoliciesCompletedHandler;
            SetPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                SetPoliciesCompletedEventHandler updated = (SetPoliciesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from setPoliciesCompletedHandler. A list P+Q minus Q gives P, and P minus P then
        /// gives null.
        /// </summary>
        public void RemoveSetPoliciesCompleted(SetPoliciesCompletedEventHandler handler) {
            SetPoliciesCompletedEventHandler current = setPoliciesCompletedHandler;
            SetPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                SetPoliciesCompletedEventHandler updated = (SetPoliciesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getPoliciesCompletedHandler. This field is independent of
        /// setPoliciesCompletedHandler even when the same handler is passed to both.
        /// </summary>
        public void AddGetPoliciesCompleted(GetPoliciesCompletedEventHandler handler) {
            GetPoliciesCompletedEventHandler current = getPoliciesCompletedHandler;
            GetPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                GetPoliciesCompletedEventHandler updated = (GetPoliciesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getPoliciesCompletedHandler. Removing from one field never changes the
        /// other policy list.
        /// </summary>
        public void RemoveGetPoliciesCompleted(GetPoliciesCompletedEventHandler handler) {
            GetPoliciesCompletedEventHandler current = getPoliciesCompletedHandler;
            GetPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                GetPoliciesCompletedEventHandler updated = (GetPoliciesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getItemDataSourcePromptsCompletedHandler, appending to the list read on the pass
        /// whose swap succeeds.
        /// </summary>
        public void AddGetItemDataSourcePromptsCompleted(GetItemDataSourcePromptsCompletedEventHandler handler) {
            GetItemDataSourcePromptsCompletedEventHandler current = getItemDataSourcePromptsCompletedHandler;
            GetItemDataSourcePromptsCompletedEventHandler expected;
            do {
                expected = current;
                GetItemDataSourcePromptsCompletedEventHandler updated = (GetItemDataSourcePromptsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemDataSourcePromptsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getItemDataSourcePromptsCompletedHandler. Passing null leaves the current
        /// list in place after one pass.
        /// </summary>
        public void RemoveGetItemDataSourcePromptsCompleted(GetItemDataSourcePromptsCompletedEventHandler handler) {
            GetItemDataSourcePromptsCompletedEventHandler current = getItemDataSourcePromptsCompletedHandler;
            GetItemDataSourcePromptsCompletedEventHandler expected;
            do {
                expected = current;
                GetItemDataSourcePromptsCompletedEventHandler updated = (GetItemDataSourcePromptsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getItemDataSourcePromptsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to generateModelCompletedHandler. An earlier copy of the field keeps the list it
        /// had before this call.
        /// </summary>
        public void AddGenerateModelCompleted(GenerateModelCompletedEventHandler handler) {
            GenerateModelCompletedEventHandler current = generateModelCompletedHandler;
            GenerateModelCompletedEventHandler expected;
            do {
                expected = current;
                GenerateModelCompletedEventHandler updated = (GenerateModelCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref generateModelCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from generateModelCompletedHandler. When the list becomes empty, null is stored
        /// and the next add starts again from a single handler.
        /// </summary>
        public void RemoveGenerateModelCompleted(GenerateModelCompletedEventHandler handler) {
            GenerateModelCompletedEventHandler current = generateModelCompletedHandler;
            GenerateModelCompletedEventHandler expected;
            do {
                expected = current;
                GenerateModelCompletedEventHandler updated = (GenerateModelCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref generateModelCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getModelItemPermissionsCompletedHandler. Duplicate registrations are allowed and
        /// each adds one more entry.
        /// </summary>
        public void AddGetModelItemPermissionsCompleted(GetModelItemPermissionsCompletedEventHandler handler) {
            GetModelItemPermissionsCompletedEventHandler current = getModelItemPermissionsCompletedHandler;
            GetModelItemPermissionsCompletedEventHandler expected;
            do {
                expected = current;
                GetModelItemPermissionsCompletedEventHandler updated = (GetModelItemPermissionsCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getModelItemPermissionsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getModelItemPermissionsCompletedHandler. One call removes at most one
        /// occurrence of handler.
        /// </summary>
        public void RemoveGetModelItemPermissionsCompleted(GetModelItemPermissionsCompletedEventHandler handler) {
            GetModelItemPermissionsCompletedEventHandler current = getModelItemPermissionsCompletedHandler;
            GetModelItemPermissionsCompletedEventHandler expected;
            do {
                expected = current;
                GetModelItemPermissionsCompletedEventHandler updated = (GetModelItemPermissionsCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getModelItemPermissionsCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to setModelItemPoliciesCompletedHandler, using the combine and compare-and-swap
        /// loop shared by every Add method here.
        /// </summary>
        public void AddSetModelItemPoliciesCompleted(SetModelItemPoliciesCompletedEventHandler handler) {
            SetModelItemPoliciesCompletedEventHandler current = setModelItemPoliciesCompletedHandler;
            SetModelItemPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                SetModelItemPoliciesCompletedEventHandler updated = (SetModelItemPoliciesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setModelItemPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from setModelItemPoliciesCompletedHandler. Concurrent adds and removes on this
        /// field are applied one after another, each on top of the result of the other.
        /// </summary>
        public void RemoveSetModelItemPoliciesCompleted(SetModelItemPoliciesCompletedEventHandler handler) {
            SetModelItemPoliciesCompletedEventHandler current = setModelItemPoliciesCompletedHandler;
            SetModelItemPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                SetModelItemPoliciesCompletedEventHandler updated = (SetModelItemPoliciesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref setModelItemPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Adds to getModelItemPoliciesCompletedHandler. This list is separate from the
        /// SetModelItemPolicies list above.
        /// </summary>
        public void AddGetModelItemPoliciesCompleted(GetModelItemPoliciesCompletedEventHandler handler) {
            GetModelItemPoliciesCompletedEventHandler current = getModelItemPoliciesCompletedHandler;
            GetModelItemPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                GetModelItemPoliciesCompletedEventHandler updated = (GetModelItemPoliciesCompletedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getModelItemPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
        
        /// <summary>
        /// Removes from getModelItemPoliciesCompletedHandler. Like every Remove method here, it
        /// returns quietly whether or not handler was found, and stores null once no handler is
        /// left.
        /// </summary>
        public void RemoveGetModelItemPoliciesCompleted(GetModelItemPoliciesCompletedEventHandler handler) {
            GetModelItemPoliciesCompletedEventHandler current = getModelItemPoliciesCompletedHandler;
            GetModelItemPoliciesCompletedEventHandler expected;
            do {
                expected = current;
                GetModelItemPoliciesCompletedEventHandler updated = (GetModelItemPoliciesCompletedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref getModelItemPoliciesCompletedHandler, updated, expected);
            }
            while ((object)current != (object)expected);
        }
    }
}
