/*
 * Turns SharePoint list item events into audit event objects and hands each one, with its
 * validator and factory, to EventReceiverHelper.ProcessEvent. Most events build their audit record
 * straight from the current event properties. Updating and deleting work in two stages when a
 * correlation token exists. The "-ing" handler stores a snapshot of the item in a static
 * dictionary. The matching "-ed" handler takes that snapshot back out and copies its display
 * fields onto the event. Without a token, the "-ing" handler records the finished event at once
 * and nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using Common.Logging;
using Microsoft.SharePoint;
using Ellavan.Spa.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces;



namespace Ellavan.SharePoint.Audit.EventReceivers
{
    public class ItemEventReceiver : SPItemEventReceiver
    {
        /// <summary>
        /// Holds snapshots taken in ItemUpdating until ItemUpdated reads them. It is static, so
        /// every receiver instance and thread shares the same entries.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ListItemUpdatingCacheData> updatedItems = new ConcurrentDictionary<Guid, ListItemUpdatingCacheData>();
        /// <summary>
        /// Holds snapshots taken in ItemDeleting. ItemDeleted builds its event from these rather
        /// than from the event's ListItem.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ListItemCacheData> deletedItems = new ConcurrentDictionary<Guid, ListItemCacheData>();
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once in the constructor and read each time a client IP is resolved. If the
        /// constructor's read of HttpContext.Current throws, this stays null and null is what gets
        /// passed to ClientIPFromRequest.
        /// </summary>
        private readonly HttpContext context;

        public ItemEventReceiver()
        {
            try
            {
                context = HttpContext.Current;
            }
            catch (Exception ex)
            {
                logger.Error("Cannot initailize ItemEventReceiver", ex);
            }
        }

        /// <summary>
        /// Holds the item fields captured before a change, which UpdateItemFromCache later copies
        /// onto the audit event.
        /// </summary>
        private class ListItemCacheData
        {
            public ListItemCacheData()
            {
                // Starts at Guid.Empty, so a snapshot built here without GetListItemEventData
                // carries no item identity.
                UniquieId = Guid.Empty;
            }

            public Guid UniquieId { get; set; }
            public string UserHostAddress { get; set; }
            public string DisplayName { get; set; }
            public string Url { get; set; }
            public ListItemType ItemType { get; set; }
        }

        private class ListItemUpdatingCacheData : ListItemCacheData
        {
            public IDictionary<Guid, string> Fields { get; set; }
        }

        #region Added

        public override void ItemAdded(SPItemEventProperties properties)
        {
            // Uses the general validator, then a factory that builds the event from the current
            // properties with no extra fields.
            ProcessEvent<ListItemAddedEvent>(properties, SPEventReceiverType.ItemAdded, base.ItemAdded, ValidateParameters, GetItemAddedEvent);
        }

        private ListItemAddedEvent GetItemAddedEvent(SPItemEventProperties properties)
        {
            return GetListItemEvent<ListItemAddedEvent>(properties);
        }

        #endregion

        #region ItemAttachment

        public override void ItemAttachmentAdded(SPItemEventProperties properties)
        {
            ProcessEvent(properties, SPEventReceiverType.ItemAttachmentAdded, base.ItemAttachmentAdded, ValidateParameters, GetAttachmentAddedEvent);
        }

        public override void ItemAttachmentDeleted(SPItemEventProperties properties)
        {
            ProcessEvent(properties, SPEventReceiverType.ItemAttachmentDeleted, base.ItemAttachmentDeleted, ValidateParameters, GetAttachmentDeletedEvent);
        }

        

        private ListItemAttachmentAddedEvent GetAttachmentAddedEvent(SPItemEventProperties properties)
        {
            var evt = GetListItemEvent<ListItemAttachmentAddedEvent>(properties);
            // Only the last path segment is kept. For example,
            // "Lists/Tasks/Attachments/1/report.docx" is stored as "report.docx".
            evt.AttachmentName = Path.GetFileName(properties.AfterUrl);
            return evt;
        }

        private ListItemAttachmentDeletedEvent GetAttachmentDeletedEvent(SPItemEventProperties properties)
        {
            var evt = GetListItemEvent<ListItemAttachmentDeletedEvent>(properties);
            // A deleted attachment no longer has an after URL, so its name is taken from
            // BeforeUrl.
            evt.AttachmentName = Path.GetFileName(properties.BeforeUrl);
            return evt;
        }

        #endregion

        #region CheckedOut-CheckedIn

        public override void ItemCheckedIn(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemCheckedInEvent>(properties, SPEventReceiverType.ItemCheckedIn, base.ItemCheckedIn, ValidateParameters, GetListItemEvent<ListItemCheckedInEvent>);
        }

        public override void ItemCheckedOut(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemCheckedOutEvent>(properties, SPEventReceiverType.ItemCheckedOut, base.ItemCheckedOut, ValidateParameters, GetListItemEvent<ListItemCheckedOutEvent>);
        }

        public override void ItemUncheckedOut(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemUncheckedOutEvent>(properties, SPEventReceiverType.ItemUncheckedOut, base.ItemUncheckedOut, ValidateParameters, GetListItemEvent<ListItemUncheckedOutEvent>);
        }

        #endregion

        public override void ItemFileConverted(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemFileConvertedEvent>(properties, SPEventReceiverType.ItemFileConverted, base.ItemFileConverted, ValidateParameters, GetListItemEvent<ListItemFileConvertedEvent>);
        }

        public override void ItemFileMoved(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemFileMovedEvent>(properties, SPEventReceiverType.ItemFileMoved, base.ItemFileMoved, ValidateParameters, GetFileMovedEvent);
        }

        #region Updating-Updated

        public override void ItemUpdating(SPItemEventProperties properties)
        {
            // A correlation token selects the two-stage path: the pre-update state is cached here
            // and the event is emitted later by ItemUpdated.
            if (CorrelationIdHelper.GetCurrentCorrelationToken() != null)
            {
                EventReceiverHelper.AddEventDataToCache(properties, SPEventReceiverType.ItemUpdating, base.ItemUpdating, ValidateParameters,
                    GetListItemUpdatingCacheData, updatedItems);
                return;
            }
            // With no token, the event is emitted now as ItemUpdated. The validator therefore
            // checks against ItemUpdated, while base.ItemUpdating is the base action passed along.
            ProcessEvent<ListItemUpdatedEvent>(properties, SPEventReceiverType.ItemUpdated, base.ItemUpdating, ValidateParameters, GetListItemEvent<ListItemUpdatedEvent>);
        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemUpdatedEvent>(properties, SPEventReceiverType.ItemUpdated, base.ItemUpdated, ValidateParameters, GetItemUpdatedEvent);
        }
     
        private ListItemUpdatedEvent GetItemUpdatedEvent(SPItemEventProperties properties)
        {
            // The snapshot is looked up by the current event type. A null result means no snapshot
            // was found, and the factory then returns null instead of an event.
            var cachedItem = EventReceiverHelper.TryGetCacheData(updatedItems, properties.EventType);
            if (cachedItem == null)
            {
                return null;
            }

            var evt = GetListItemEvent<ListItemUpdatedEvent>(properties);
            // Id, time and user come from the current event. Display name, IP, URL and item type
            // are replaced with the values captured before the update.
            UpdateItemFromCache(evt, cachedItem);

            return evt;
        }

       
        #endregion
      
        #region Deleting-Deleted

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            // Same split as ItemUpdating: with a token, the item's state is captured here while
            // the item still exists.
            if (CorrelationIdHelper.GetCurrentCorrelationToken() != null)
            {
                EventReceiverHelper.AddEventDataToCache(properties, SPEventReceiverType.ItemDeleting, base.ItemDeleting, ValidateParameters,
                    GetListItemEventData<ListItemCacheData>, deletedItems);
                return;
            }
            // Validating as ItemDeleted means IsAuditedItem skips its ListItem null check on this
            // path.
            ProcessEvent<ListItemDeletedEvent>(properties, SPEventReceiverType.ItemDeleted, base.ItemDeleting, ValidateParameters, GetListItemEvent<ListItemDeletedEvent>);
        }

        public override void ItemDeleted(SPItemEventProperties properties)
        {
            ProcessEvent<ListItemDeletedEvent>(properties, SPEventReceiverType.ItemDeleted, base.ItemDeleted, ValidateParameters, GetItemDeletedEvent);
        }
       
        
        private ListItemDeletedEvent GetItemDeletedEvent(SPItemEventProperties properties)
        {
            var cachedItem = EventReceiverHelper.TryGetCacheData(deletedItems, properties.EventType);
            if (cachedItem == null)
            {
                return null;
            }

            // The item id comes from the cached snapshot, not from properties.ListItem. This
            // matches IsAuditedItem, which does not require a ListItem for ItemDeleted.
            var evt = GetListItemEventCore<ListItemDeletedEvent>(cachedItem.UniquieId, properties);
            UpdateItemFromCache(evt, cachedItem);

            return evt;
        }


        #endregion

        #region Common, helpers 

        /// <summary>
        /// Wraps the generic snapshot builder so it fits the single-argument factory delegate that
        /// AddEventDataToCache takes.
        /// </summary>
        private ListItemUpdatingCacheData GetListItemUpdatingCacheData(SPItemEventProperties properties)
        {
            return GetListItemEventData<ListItemUpdatingCacheData>(properties);
        }

        /// <summary>
        /// Pins the generic event type so each handler above passes its factory method group
        /// without extra casts.
        /// </summary>
        private static void ProcessEvent<TEvent>(SPItemEventProperties properties, SPEventReceiverType operation, Action<SPItemEventProperties> preProcessAction, Func<SPItemEventProperties, SPEventReceiverType, bool> validateFunc, Func<SPItemEventProperties, TEvent> factory) where TEvent : Event
        {
            EventReceiverHelper.ProcessEvent(properties, operation, preProcessAction, validateFunc, factory);
        }

        /// <summary>
        /// Checks run in order: first the shared parameter checks, then the audit-scope check.
        /// Failing either one returns false.
        /// </summary>
        private static bool ValidateParameters(SPItemEventProperties properties, SPEventReceiverType operation)
        {
            if (!EventReceiverHelper.ValidateParameters(properties, operation))
            {
                return false;
            }
            if (!IsAuditedItem(properties, operation))
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Skip processing of {0} event. Because item is validatton properties failed.", operation.ToString());
                return false;
            }

            return true;
        }

        private ListItemFileMovedEvent GetFileMovedEvent(SPItemEventProperties properties)
        {
            var evt = GetListItemEvent<ListItemFileMovedEvent>(properties);
            // Both URLs are copied because a move is only meaningful with its source and target.
            evt.BeforeUrl = properties.BeforeUrl;
            evt.AfterUrl = properties.AfterUrl;
            return evt;
        }

        private T GetListItemEventCore<T>(Guid listItemId, SPItemEventProperties properties) where T : ListItemEvent, new()
        {
            var evt = new T();
            // Every list item event is stamped with the same identity, user, location and time
            // fields. That lets the two-stage paths overwrite only the item-specific part.
            SetDefaultProperty(evt, listItemId, properties);

            return evt;
        }

        private T GetListItemEvent<T>(SPItemEventProperties properties) where T : ListItemEvent, new()
        {
            // Reads properties.ListItem.UniqueId directly, so the event must carry a ListItem.
            return GetListItemEventCore<T>(properties.ListItem.UniqueId, properties);
        }

        private T GetListItemEventData<T>(SPItemEventProperties properties) where T : ListItemCacheData, new()
        {
            var evt = new T();

            // Captures identity, client IP, display name, full URL and item type. These are the
            // fields UpdateItemFromCache later copies back, except the identity.
            evt.UniquieId = properties.ListItem.UniqueId;
            evt.UserHostAddress = EventReceiverHelper.ClientIPFromRequest(context);
            evt.DisplayName = properties.ListItem.DisplayName;
            evt.Url = Combine(properties.WebUrl, properties.ListItem.Url);
            evt.ItemType = GetListItemType(properties.ListItem);
            return evt;
        }

        private void SetDefaultProperty(ListItemEvent dest, Guid listItemId, SPItemEventProperties properties)
        {
            // The key pairs the item id with a list key, which in turn pairs the list id with the
            // web's key.
            dest.Id = new ListItemKey(listItemId, GetListKey(properties));
            // UTC is taken when the event object is built, not when the change happened. For the
            // two-stage path that is the "-ed" handler's time.
            dest.Time = DateTime.UtcNow;

            dest.UserLogin = properties.UserLoginName;
            dest.UserDisplayName = properties.UserDisplayName;
            dest.UserHostAddress = EventReceiverHelper.ClientIPFromRequest(context);

            dest.ListTitle = properties.ListTitle;

            dest.WebUrl = properties.WebUrl;

            dest.ListTemplate = GetListTemplateName(properties);
            dest.WebApplicationUrl = GetWebApplicationUrl(properties);
            dest.SiteUrl = GetSiteUrl(properties);
            dest.ListUrl = EventFieldProcessor.GetRootFolderUrl(properties.List);
            
            // Item-specific fields are filled only when a ListItem is present; otherwise they keep
            // their default values.
            if (properties.ListItem != null)
            {
                dest.Url = Combine(properties.WebUrl, properties.ListItem.Url);
                dest.DisplayName = properties.ListItem.DisplayName;
                dest.ItemType = GetListItemType(properties.ListItem);
            }
        }

        private static string GetWebApplicationUrl(SPItemEventProperties properties)
        {
            // Resolves the web application's default-zone URL through the helper rather than the
            // request host.
            return EventReceiverHelper.GetDefaultZoneUrl(properties.Web.Site.WebApplication);
        }

        private static string GetSiteUrl(SPItemEventProperties properties)
        {
            return properties.Web.Site.Url;
        }

        private static ListItemType GetListItemType(SPListItem item)
        {
            return AuditLogHelper.GetListItemType(item);
        }

        
        private static string GetListTemplateName(SPItemEventProperties properties)
        {
            // The base template is turned into a name in the context of the current web.
            return EventReceiverHelper.GetListTemplateName(properties.Web, properties.List.BaseTemplate);
        }

        private static object TryGetRootFolderProperty(SPList list, string propertyName)
        {
            try
            {
                return list.RootFolder.Properties[propertyName];
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format(CultureInfo.InvariantCulture, "Cannot retrieve the property from rootfolder of list."), ex);
                return null;
            }
        }

        private static void UpdateItemFromCache<TEvent>(TEvent source, ListItemCacheData cacheItem) where TEvent : ListItemEvent
        {
            // Only these four fields are overwritten; Id, Time, user login and user display name
            // keep the values set from the current event.
            source.DisplayName = cacheItem.DisplayName;
            source.UserHostAddress = cacheItem.UserHostAddress;
            source.Url = cacheItem.Url;
            source.ItemType = cacheItem.ItemType;
        }

        private static ListKey GetListKey(SPItemEventProperties properties)
        {
            // Combines the list id with the web's key, so the same list id under different webs
            // gives different keys.
            return new ListKey(properties.ListId, ServerObjectKeyBuilder.GetWebSiteKey(properties.Web));
        }

        private static string Combine(string first, string second)
        {
            // Capacity is sized for both parts plus one possible slash, so the builder does not
            // need to grow.
            var result = new StringBuilder(first.Length + second.Length + 1);

            result.Append(first);
            if (!first.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                result.Append("/");
            }
            result.Append(second);

            return result.ToString();
        }

        private static bool IsAuditedItem(SPItemEventProperties properties, SPEventReceiverType operation)
        {
            // The list-level audit setting is checked first; a list that is not audited is
            // rejected whatever the operation.
            var isAudited = EventReceiverHelper.IsAuditedList(properties);
            // For any operation other than ItemDeleted, an audited list still needs a ListItem.
            // ItemDeleted passes on the list check alone.
            if (isAudited && operation != SPEventReceiverType.ItemDeleted)
            {
                isAudited = properties.ListItem != null;
            }
            return isAudited;
        }

        #endregion
    }
}
