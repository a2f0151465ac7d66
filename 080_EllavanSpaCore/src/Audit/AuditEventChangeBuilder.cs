/*
 * Turns audited SharePoint events for site collections, webs, lists, list items and custom events
 * into a filled-in AuditChangeHelper, using visitor double dispatch so that each event type
 * reaches its own Visit overload. Apart from the receiver-error overload, every overload sets the
 * change type, object type, object path and object URL, then adds properties. The change type
 * comes from a static table that maps AuditOperation values to AuditChangeType values. Which extra
 * properties get written depends on the VisibilityMasks given to the constructor, and the same
 * masks are passed on to SharePointEventChangeHelper for the common and object-id properties.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Core.Properties;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Visitor whose context argument is the AuditChangeHelper being filled. The caller owns the
    /// helper and gets the result back through it, because every Visit returns void.
    /// </summary>
    internal class AuditEventChangeBuilder : IContextEventVisitor<AuditChangeHelper>
    {
        /// <summary>
        /// Shared by every visit. Its checks decide whether title, template, display-name and
        /// parent-web properties are written, and it is passed on to SharePointEventChangeHelper.
        /// </summary>
        private readonly VisibilityMasks _visibilityMasks;

        public AuditEventChangeBuilder(VisibilityMasks visibilityMasks)
        {
            _visibilityMasks = visibilityMasks;
        }

        /// <summary>
        /// Built once when the type is initialised and only read afterwards, so every instance
        /// shares a single lookup table.
        /// </summary>
        private static readonly IDictionary<AuditOperation, AuditChangeType> OperationMap = GetOperationMap();

        public void Visit(AuditChangeHelper helper, SiteCollectionEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            // The event's own operation is first turned into an AuditOperation by
            // GetNativeOperation and then looked up in OperationMap. For example, a site deletion
            // maps to Removed.
            helper.ChangeType = ConvertOperation(evt.Operation.GetNativeOperation());

            // For a site collection, the path and the URL are both the event URL, and only the
            // object id is added after them.
            helper.ObjectType = Resources.AuditObjectSiteTypeName;
            helper.ObjectPath = evt.Url;
            helper.ObjectUrl = evt.Url;

            AddObjectIdProperty(helper, evt.GetId());
        }

        public void Visit(AuditChangeHelper helper, WebSiteEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            helper.ChangeType = ConvertOperation(evt.Operation.GetNativeOperation());

            helper.ObjectType = Resources.AuditObjectWebTypeName;
            helper.ObjectPath = evt.Url;
            helper.ObjectUrl = evt.Url;

            // Only these three web operations add title, template, common and object-id
            // properties. Any other web operation leaves just the four basic fields set.
            switch (evt.Operation)
            {
                case WebAuditOperation.WebProvisioned:
                    HandleWebCreatedEvent(helper, evt);
                    break;
                case WebAuditOperation.WebMoved:
                    HandleWebMovedEvent(helper, evt);
                    break;
                case WebAuditOperation.WebDeleted:
                    HandleWebDeletedEvent(helper, evt);
                    break;
            }
        }

        private void HandleWebDeletedEvent(AuditChangeHelper helper, WebSiteEvent evt)
        {
            AddTitleWebProperties(helper, evt);
        }

        private void HandleWebMovedEvent(AuditChangeHelper helper, WebSiteEvent evt)
        {
            AddTitleWebProperties(helper, evt);

            // A move records the web's relative URL before and after the move as a single Url
            // detail.
            helper.AddDetail(Resources.UrlPropertyName, evt.RelativeUrl, evt.NewRelativeUrl);
        }

        private void HandleWebCreatedEvent(AuditChangeHelper helper, WebSiteEvent evt)
        {
            AddTitleWebProperties(helper, evt);
        }

        /// <summary>
        /// Shared by the created, moved and deleted handlers. Properties are added in this order:
        /// title and template (when the common mask allows them), then the common properties, then
        /// the object id.
        /// </summary>
        private void AddTitleWebProperties(AuditChangeHelper helper, WebSiteEvent evt)
        {
            if (_visibilityMasks.IsRequiredCommonProperty())
            {
                helper.AddProperty(Resources.TitlePropertyName, evt.Title);
                helper.AddProperty(Resources.TemplatePropertyName, evt.Template);
            }

            AddCommonProperties(helper, evt);
            AddObjectIdProperty(helper, evt.GetId());
        }

        public void Visit(AuditChangeHelper helper, ListEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            helper.ChangeType = ConvertOperation(evt.Operation.GetNativeOperation());

            helper.ObjectType = Resources.AuditObjectListTypeName;
            helper.ObjectPath = evt.Url;
            helper.ObjectUrl = evt.Url;

            AddListProperties(helper, evt);
        }

        private void AddListProperties(AuditChangeHelper helper, ListEvent evt)
        {
            if (_visibilityMasks.IsRequiredCommonProperty())
            {
                helper.AddProperty(Resources.TitlePropertyName, evt.Title);
                helper.AddProperty(Resources.TemplatePropertyName, evt.Template);
            }

            AddCommonProperties(helper, evt);

            // The parent web URL is written as a database property, and only when the database
            // mask allows it.
            if (_visibilityMasks.IsRequiredDatabaseProperty())
            {
                helper.AddDatabaseProperty(Resources.ObjectParentPropertyName, evt.WebUrl);
            }

            AddObjectIdProperty(helper, evt.GetId());
        }

        /// <summary>
        /// Handles the base list-item event. Each subtype below has its own overload, but all of
        /// them go through AddListItemProperties, so a list item's change type, paths and
        /// properties are built the same way whatever the subtype.
        /// </summary>
        public void Visit(AuditChangeHelper helper, ListItemEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemAddedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemAttachmentDeletedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);

            // A deleted attachment is recorded with its name as the old value and null as the new
            // value. The added case below does the reverse.
            helper.AddMultipleDetail(Resources.AttachmentsProperty, evt.AttachmentName, null);
        }

        public void Visit(AuditChangeHelper helper, ListItemAttachmentAddedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);

            helper.AddMultipleDetail(Resources.AttachmentsProperty, null, evt.AttachmentName);
        }

        public void Visit(AuditChangeHelper helper, ListItemCheckedOutEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemCheckedInEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemFileMovedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);

            // A file move records the item's URL before and after the move under the item-path
            // detail.
            helper.AddDetail(Resources.ItemPathPropertyName, evt.BeforeUrl, evt.AfterUrl);
        }

        public void Visit(AuditChangeHelper helper, ListItemFileConvertedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemUpdatedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemDeletedEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        public void Visit(AuditChangeHelper helper, ListItemUncheckedOutEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            AddListItemProperties(helper, evt);
        }

        /// <summary>
        /// Sets the change type, object type, path and location for the item, then adds properties
        /// in this order: display name, list title and list template under the common mask; then
        /// the common properties; then the parent web URL under the database mask; then the object
        /// id.
        /// </summary>
        private void AddListItemProperties(AuditChangeHelper helper, ListItemEvent evt)
        {
            helper.ChangeType = ConvertOperation(evt.Operation.GetNativeOperation());
            helper.ObjectType = GetItemType(evt.ItemType);
            helper.ObjectPath = GetItemPath(evt);
            helper.ObjectUrl = GetItemLocation(evt);

            if (_visibilityMasks.IsRequiredCommonProperty())
            {
                // The display name is stored under the label taken from CommonItems.DisplayName
                // rather than under a resource string.
                helper.AddProperty(CommonItems.DisplayName.DisplayName, evt.DisplayName);
                helper.AddProperty(Resources.ObjectNamePropertyName, evt.ListTitle);
                helper.AddProperty(Resources.ListObjectTypePropertyName, evt.ListTemplate);
            }

            AddCommonProperties(helper, evt);

            if (_visibilityMasks.IsRequiredDatabaseProperty())
            {
                helper.AddDatabaseProperty(Resources.ObjectParentPropertyName, evt.WebUrl);
            }

            AddObjectIdProperty(helper, evt.GetId());
        }

        /// <summary>
        /// A folder's path is built from its list URL and its display name by
        /// AuditChangeHelper.GetListItemObjectPath. Documents and plain items use the event URL
        /// unchanged.
        /// </summary>
        private static string GetItemPath(ListItemEvent evt)
        {
            return evt.ItemType == ListItemType.Folder
                ? AuditChangeHelper.GetListItemObjectPath(evt.ListUrl, evt.DisplayName)
                : evt.Url;
        }

        /// <summary>
        /// A folder's location points at its containing list, while other items point at their own
        /// URL. A folder therefore gets a path and a URL that differ.
        /// </summary>
        private static string GetItemLocation(ListItemEvent evt)
        {
            return evt.ItemType == ListItemType.Folder
                ? evt.ListUrl
                : evt.Url;
        }

        public void Visit(AuditChangeHelper helper, CustomSPEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            // The change type comes from the event name after GetNativeOperation, looked up in
            // OperationMap. The operation property instead uses the CustomEventName overload,
            // which returns a display name: Declare gives DeclareOpName, and any unlisted name
            // gives UnknownOpName.
            helper.ChangeType = ConvertOperation(evt.EventName.GetNativeOperation());
            helper.ObjectType = GetItemType(evt.ItemType);
            helper.ObjectPath = evt.Url;
            helper.ObjectUrl = evt.Url;
            helper.AddProperty(Resources.OperationPropertyName, ConvertOperation(evt.EventName), false);
           
            AddCommonProperties(helper, evt);
            AddObjectIdProperty(helper, evt.GetId());
        }

        public void Visit(AuditChangeHelper helper, ReceiverErrorEvent evt)
        {
            if (helper == null) throw new ArgumentNullException(nameof(helper));
            if (evt == null) throw new ArgumentNullException(nameof(evt));

            // Once both arguments pass their null checks, this overload always throws. A receiver
            // error event can never be turned into a change here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Passes the masks along so the shared helper can decide whether the object id is written.
        /// </summary>
        private void AddObjectIdProperty(AuditChangeHelper helper, Guid id)
        {
            SharePointEventChangeHelper.AddObjectIdProperty(_visibilityMasks, helper, id);
        }

        /// <summary>
        /// Adds the properties that all events share, again filtered by the same masks.
        /// </summary>
        private void AddCommonProperties(AuditChangeHelper helper, Event evt)
        {
            SharePointEventChangeHelper.AddCommonProperties(_visibilityMasks, helper, evt);
        }

        /// <summary>
        /// Only Declare and Undeclare have their own names. Every other value falls through to
        /// UnknownOpName.
        /// </summary>
        private static string ConvertOperation(CustomEventName eventName)
        {
            switch (eventName)
            {
                case CustomEventName.Declare:
                    return Resources.DeclareOpName;
                case CustomEventName.Undeclare:
                    return Resources.UndeclareOpName;
            }

            return Resources.UnknownOpName;
        }

        /// <summary>
        /// Two overloads exist because custom events and list-item events carry different item-type
        /// enums. In both, only Document gives the document type name, and every other value,
        /// folders included, gives the item type name.
        /// </summary>
        private static string GetItemType(AuditEventItemType type)
        {
            return type == AuditEventItemType.Document
                ? Resources.AuditObjectDocumentTypeName
                : Resources.AuditObjectItemTypeName;
        }

        private static string GetItemType(ListItemType type)
        {
            return type == ListItemType.Document
                ? Resources.AuditObjectDocumentTypeName
                : Resources.AuditObjectItemTypeName;
        }

        /// <summary>
        /// An operation that is not in the table yields Unknown instead of throwing, so new
        /// operations degrade to an unknown change type.
        /// </summary>
        private static AuditChangeType ConvertOperation(AuditOperation op)
        {
            return OperationMap.ContainsKey(op) 
                ? OperationMap[op] 
                : AuditChangeType.Unknown;
        }

        /// <summary>
        /// Several operations collapse into one change type. Attachment additions and deletions,
        /// item and list updates, and declare and undeclare all become Modified. What actually
        /// happened stays visible only through the details or the operation property that the
        /// visitors add.
        /// </summary>
        private static IDictionary<AuditOperation, AuditChangeType> GetOperationMap()
        {
            return new Dictionary<AuditOperation, AuditChangeType>()
            {
                { AuditOperation.ItemAdded, AuditChangeType.Added },
                { AuditOperation.ListAdded, AuditChangeType.Added },
                { AuditOperation.ItemDeleted, AuditChangeType.Removed },
                { AuditOperation.ListDeleted, AuditChangeType.Removed },
                { AuditOperation.SiteDeleted, AuditChangeType.Removed },
                { AuditOperation.WebDeleted, AuditChangeType.Removed },
                { AuditOperation.WebProvisioned, AuditChangeType.Added },
                { AuditOperation.ItemAttachmentAdded, AuditChangeType.Modified },
                { AuditOperation.ItemAttachmentDeleted, AuditChangeType.Modified },
                { AuditOperation.ItemCheckedOut, AuditChangeType.CheckedOut },
                { AuditOperation.ItemCheckedIn, AuditChangeType.CheckedIn },
                { AuditOperation.ItemUncheckedOut, AuditChangeType.UncheckedOut },
                { AuditOperation.ItemUpdated, AuditChangeType.Modified },
                { AuditOperation.ListUpdated, AuditChangeType.Modified },
                { AuditOperation.ItemFileMoved, AuditChangeType.Moved },
                { AuditOperation.WebMoved, AuditChangeType.Moved },
                { AuditOperation.ItemDeclare, AuditChangeType.Modified },
                { AuditOperation.ItemUndeclare, AuditChangeType.Modified }
            };
        }
    }
}
