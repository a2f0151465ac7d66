/*
 * Decides, for each kind of audit event, whether the audit configuration asks for that event's
 * operation to be recorded, and writes the answer into the SearchResult passed as context. Most
 * Visit overloads check both arguments for null, convert the event's operation to the matching
 * audit operation type, and query the configuration list for the event's own object and its
 * ancestors. Each query carries a filter flag for whether a setting covers the object itself or
 * its children. The first matching query sets the result to true; when none match, the event is
 * logged at debug level as prefiltered.
 */
using System;
using System.Globalization;

using Common.Logging;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using SiteAuditOperation = Ellavan.Spa.Services.Interfaces.SiteAuditOperation;
using WebAuditOperation = Ellavan.Spa.Services.Interfaces.WebAuditOperation;
using ListAuditOperation = Ellavan.Spa.Services.Interfaces.ListAuditOperation;
using ItemAuditOperation = Ellavan.Spa.Services.Interfaces.ItemAuditOperation;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Each event type gets its own Visit overload so that visitor dispatch selects the right
    /// hierarchy check; the result is returned through context.Result rather than a return value.
    /// </summary>
    internal class EventAuditOperationsFilter : IContextEventVisitor<SearchResult>
    {
        /// <summary>
        /// Stored as given with no null check, so a null list only fails on the first Visit that
        /// queries it; the custom and receiver error overloads never touch it.
        /// </summary>
        private readonly AuditConfigurationList _auditConfigurations;
        
        public EventAuditOperationsFilter(AuditConfigurationList auditConfigurations)
        {
            this._auditConfigurations = auditConfigurations;
        }

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A site collection has no parent level to consult, so only a setting on the site itself,
        /// flagged ThisObject, can keep the event.
        /// </summary>
        public void Visit(SearchResult context, SiteCollectionEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            SiteAuditOperation operation = AuditOperationConverter.ConvertOperation(@event.Operation);
            context.Result = _auditConfigurations.OperationExists(
                    @event.Id, AuditOperationHelper.Create<SiteAuditOperation, SiteLevelSiteOperationFilters>(operation, SiteLevelSiteOperationFilters.ThisObject));

            if (!context.Result)
            {
               // Arguments are formatted with the invariant culture, so the operation and URL
               // appear the same in the log whatever the server locale.
               Log.DebugFormat(CultureInfo.InvariantCulture, "Prefiltered event {0}: {1}", @event.Operation, @event.Url);
            }
        }

        /// <summary>
        /// Both arguments are validated even though neither is read, keeping the contract identical
        /// across overloads.
        /// </summary>
        public void Visit(SearchResult context, CustomSPEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            // Audit is always enabled for custom events
            context.Result = true;
        }

        /// <summary>
        /// Receiver error events are always dropped, and unlike the filtered cases nothing is
        /// logged for them.
        /// </summary>
        public void Visit(SearchResult context, ReceiverErrorEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            context.Result = false;
        }

        /// <summary>
        /// Checks the site level, then the web itself, and only then the parent web, stopping at
        /// the first match.
        /// </summary>
        public void Visit(SearchResult context, WebSiteEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            SiteKey siteKey = @event.Id.SiteKey;
            // An empty ParentId marks a web with no parent web, that is, the site's root web.
            bool hasParent = @event.ParentId != Guid.Empty;

            // A subweb's site-level query carries AllChildsObjects alone; a root web's query also
            // carries ThisObjectChildsOnly, because a root web is a direct child of the site.
            SiteLevelWebOperationFilters Filter = SiteLevelWebOperationFilters.AllChildsObjects;
            if (!hasParent) Filter |= SiteLevelWebOperationFilters.ThisObjectChildsOnly;
            WebAuditOperation operation = AuditOperationConverter.ConvertOperation(@event.Operation);

            // The || short-circuits: if the site-level query matches, the web-level query is never
            // made.
            context.Result = _auditConfigurations.OperationExists(siteKey, AuditOperationHelper.Create<WebAuditOperation, SiteLevelWebOperationFilters>(operation, Filter)) ||
                       _auditConfigurations.OperationExists(@event.Id, AuditOperationHelper.Create<WebAuditOperation, WebLevelWebOperationFilters>(operation, WebLevelWebOperationFilters.ThisObject));
            // Returning here skips both the parent check and the debug log for events that are
            // kept.
            if (context.Result) return;

            if (hasParent)
            {
                // The parent key combines the parent web's id with the event's own site key, so
                // only a parent in the same site is consulted.
                WebSiteKey parentKey = new WebSiteKey(@event.ParentId, siteKey);
                // Result is known to be false at this point, so |= acts as a plain assignment; the
                // parent's setting counts only when it is flagged ThisObjectChildsOnly.
                context.Result |= _auditConfigurations.OperationExists(parentKey, AuditOperationHelper.Create<WebAuditOperation, WebLevelWebOperationFilters>(operation, WebLevelWebOperationFilters.ThisObjectChildsOnly));
            }

            if (!context.Result)
            {                
                   Log.DebugFormat(CultureInfo.InvariantCulture, "Prefiltered event {0}: {1}", @event.Operation, @event.Url);
            }
        }

        /// <summary>
        /// Lists are checked from the broadest scope down: site with AllChildsObjects, web with
        /// ThisObjectChildsOnly, then the list itself with ThisObject.
        /// </summary>
        public void Visit(SearchResult context, ListEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            ListAuditOperation operation = AuditOperationConverter.ConvertOperation(@event.Operation);
            // The web and site keys are taken from the list's own key, so every query stays within
            // the event's own hierarchy.
            WebSiteKey webSiteKey = @event.Id.WebSiteKey;
            SiteKey siteKey = webSiteKey.SiteKey;
            context.Result = _auditConfigurations.OperationExists(siteKey, AuditOperationHelper.Create<ListAuditOperation, SiteLevelListOperationFilters>(operation, SiteLevelListOperationFilters.AllChildsObjects)) ||
                       _auditConfigurations.OperationExists(webSiteKey, AuditOperationHelper.Create<ListAuditOperation, WebLevelListOperationFilters>(operation, WebLevelListOperationFilters.ThisObjectChildsOnly)) ||
                       _auditConfigurations.OperationExists(@event.Id, AuditOperationHelper.Create<ListAuditOperation, ListLevelListOperationFilters>(operation, ListLevelListOperationFilters.ThisObject));

            if (!context.Result)
            {
               Log.DebugFormat(CultureInfo.InvariantCulture, "Prefiltered event {0}: {1}", @event.Operation, @event.Url);
            }
        }

        /// <summary>
        /// Every item-event overload validates its arguments and then delegates to FilterItemEvent,
        /// which receives each event typed as a ListItemEvent.
        /// </summary>
        public void Visit(SearchResult context, ListItemEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            FilterItemEvent(context, @event);
        }

        public void Visit(SearchResult context, ListItemAddedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            FilterItemEvent(context, @event);
        }

        /// <summary>
        /// Performs no null checks of its own and relies on every caller having validated both
        /// arguments first.
        /// </summary>
        private void FilterItemEvent(SearchResult context, ListItemEvent itemEvent)
        {
            ItemAuditOperation operation = AuditOperationConverter.ConvertOperation(itemEvent.Operation);
            
            // The list key, web key and site key are read in turn from the item's key, giving the
            // four scopes queried below.
            ListKey key = itemEvent.Id.ListKey;
            WebSiteKey webSiteKey = key.WebSiteKey;
            SiteKey siteKey = webSiteKey.SiteKey;

            // Example: a list-level setting for the operation with AllChildsObjects keeps an item
            // event after the site and web queries return false, and the item-level query is then
            // skipped; with no setting at any level, all four queries run and the event is logged.
            context.Result =
                _auditConfigurations.OperationExists(siteKey, AuditOperationHelper.Create<ItemAuditOperation, SiteLevelItemOperationFilters>(operation, SiteLevelItemOperationFilters.AllChildsObjects)) ||
                _auditConfigurations.OperationExists(webSiteKey, AuditOperationHelper.Create<ItemAuditOperation, WebLevelItemOperationFilters>(operation, WebLevelItemOperationFilters.ThisObjectChildsOnly)) ||
                _auditConfigurations.OperationExists(key, AuditOperationHelper.Create<ItemAuditOperation, ListLevelItemOperationFilters>(operation, ListLevelItemOperationFilters.AllChildsObjects)) ||
                _auditConfigurations.OperationExists(itemEvent.Id, AuditOperationHelper.Create<ItemAuditOperation, ItemLevelItemOperationFilters>(operation, ItemLevelItemOperationFilters.ThisObject));

            if (!context.Result)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Prefiltered event {0}: {1}", itemEvent.Operation, itemEvent.Url);
            }
        }

        /// <summary>
        /// Attachment deletions are filtered through the same item-level checks as any other item
        /// event, using the event's own keys.
        /// </summary>
        public void Visit(SearchResult context, ListItemAttachmentDeletedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            FilterItemEvent(context, @event);
        }

        public void Visit(SearchResult context, ListItemAttachmentAddedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            FilterItemEvent(context, @event);
        }

        /// <summary>
        /// Check-out, undo-check-out and check-in events differ only in the operation converted
        /// inside FilterItemEvent.
        /// </summary>
        public void Visit(SearchResult context, ListItemCheckedOutEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            FilterItemEvent(context, @event);
        }

        public void Visit(SearchResult context, ListItemUncheckedOutEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            FilterItemEvent(context, @event);
        }

        public void Visit(SearchResult context, ListItemCheckedInEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            FilterItemEvent(context, @event);
        }

        /// <summary>
        /// A moved file is judged by the keys carried in the event's Id, the same way as the other
        /// item events.
        /// </summary>
        public void Visit(SearchResult context, ListItemFileMovedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            FilterItemEvent(context, @event);
        }

        public void Visit(SearchResult context, ListItemFileConvertedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }
            
            FilterItemEvent(context, @event);
        }

        public void Visit(SearchResult context, ListItemUpdatedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            FilterItemEvent(context, @event);
        }

        /// <summary>
        /// Deletions go through the same four-level check, so a delete is recorded only if one of
        /// those scopes configures that operation.
        /// </summary>
        public void Visit(SearchResult context, ListItemDeletedEvent @event)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            FilterItemEvent(context, @event);
        }
    }
}
