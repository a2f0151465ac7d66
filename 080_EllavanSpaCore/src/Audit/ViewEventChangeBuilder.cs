/*
 * Fills an AuditChangeHelper from SharePoint view events, with one Visit overload per event kind.
 * Each overload rejects null arguments, then calls Init, which marks the change as a view, maps
 * the event's item type to an object type and adds the shared properties. Only after that does the
 * overload set the path, URL and its own properties. List and list-item views add the list id and
 * site URL as database properties only when the visibility masks require them, while the plain
 * view passes the masks and its id to a shared helper.
 */
using System;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    internal class ViewEventChangeBuilder : IContextViewEventVisitor<AuditChangeHelper>
    {
        /// <summary>
        /// These masks are kept for the builder's lifetime and are consulted on every visit to
        /// decide which optional properties are added.
        /// </summary>
        private readonly VisibilityMasks _masks;

        public ViewEventChangeBuilder(VisibilityMasks masks)
        {
            _masks = masks;
        }

        public void Visit(AuditChangeHelper target, ListViewEvent source)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Init runs first so the change type, object type and common properties are in place
            // before the view-specific values are written.
            Init(target, source);
            target.ObjectPath = source.Url;
            target.ObjectUrl = source.Url;

            target.AddProperty(CommonItems.Name.Name, source.DisplayName);
            target.AddProperty(CommonItems.Template.Name, source.Template);
            if (_masks.IsRequiredDatabaseProperty())
            {
                // Guid.ToString() uses the default hyphenated 32-digit format, so the stored list
                // id has that shape.
                Guid listId = source.GetId();
                target.AddDatabaseProperty(ListItems.ListId.Name, listId.ToString());
                target.AddDatabaseProperty(ListItems.WebSiteUrl.Name, source.WebSiteUrl);
            }
        }

        public void Visit(AuditChangeHelper target, ListItemViewEvent source)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Init(target, source);
            // Path and URL differ for list items; for other item types both fall back to the event
            // URL.
            target.ObjectPath = GetObjectPath(source);
            target.ObjectUrl = GetObjectUrl(source);

            target.AddProperty(CommonItems.DisplayName.DisplayName, source.DisplayName);
            target.AddProperty(ListItems.ListTitle.Name, source.ListTitle);
            target.AddProperty(ListItems.ListTemplate.Name, source.ListTemplate);
            if (_masks.IsRequiredDatabaseProperty())
            {
                Guid listId = source.GetId();
                target.AddDatabaseProperty(ListItems.ListId.Name, listId.ToString());
                target.AddDatabaseProperty(ListItems.WebSiteUrl.Name, source.WebSiteUrl);
            }
        }

        public void Visit(AuditChangeHelper target, ViewEvent source)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Init(target, source);
            target.ObjectPath = source.Url;
            target.ObjectUrl = source.Url;
            SharePointEventChangeHelper.AddObjectIdProperty(_masks, target, source.GetId());
        }

        private void Init(AuditChangeHelper target, ViewEvent source)
        {
            target.ChangeType = AuditChangeType.View;
            target.ObjectType = SharePointEventChangeHelper.GetObjectType(source.ItemType);
            SharePointEventChangeHelper.AddCommonProperties(_masks, target, source);
        }

        private static string GetObjectPath(ListItemViewEvent source)
        {
            if (source.ItemType == AuditEventItemType.ListItem)
            {
                // For a list item, the path is built from the list's root folder URL together with
                // the item's display name.
                return AuditChangeHelper.GetListItemObjectPath(source.ListRootFolderUrl, source.DisplayName);
            }
            return source.Url;
        }

        private static string GetObjectUrl(ListItemViewEvent source)
        {
            if (source.ItemType == AuditEventItemType.ListItem)
            {
                // For a list item, the URL is the list's root folder, not the item's own URL.
                return source.ListRootFolderUrl;
            }
            return source.Url;
        }
    }
}
