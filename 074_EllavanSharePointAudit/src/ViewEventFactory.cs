/*
 * Builds a ViewEvent from a SharePoint audit entry whose event type is View; any other type raises
 * ArgumentException. The entry's target is looked up through the shared AuditLogHelper, and its
 * concrete EntryItem type picks the event shape. List items and documents give a
 * ListItemViewEvent, and lists give a ListViewEvent. Unknown targets still marked as not existing
 * give null, and every other target gets a plain ViewEvent with only the default URL added.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Microsoft.SharePoint;
using System.Globalization;

namespace Ellavan.SharePoint.Audit
{
    class ViewEventFactory : IContextCreationPolicy<ViewEvent, SPAuditEntry>
    {
        private readonly AuditLogHelper auditLogHelper;

        public ViewEventFactory(AuditLogHelper auditLogHelper)
        {
            this.auditLogHelper = auditLogHelper;
        }

        public ViewEvent Create(SPAuditEntry spEntry)
        {
            if (spEntry.Event == SPAuditEventType.View)
            {
                return GetViewEvent(spEntry);
            }

            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown audit entry type: {0}.", spEntry.Event));
        }

        private ViewEvent GetViewEvent(SPAuditEntry spEntry)
        {
            EntryItem entry = auditLogHelper.GetEntry(spEntry);
            // DocumentEntryItem derives from ListItemEntryItem, so documents take this branch too.
            if (entry is ListItemEntryItem)
            {
                ListItemEntryItem listItem = entry as ListItemEntryItem;
                return GetListItemViewEvent(spEntry, listItem);
            }
            if (entry is ListEntryItem)
            {
                ListEntryItem list = entry as ListEntryItem;
                return GetListViewEvent(spEntry, list);
            }
            // Returning null means the caller gets no event for this entry; an unknown item marked
            // as existing falls through to the default event.
            if ((entry as UnknownEntryItem) != null && !(entry as UnknownEntryItem).ItemExists)
            {
                return null;
            }

            return GetDefaultViewEvent(spEntry);
        }

        private ViewEvent GetDefaultViewEvent(SPAuditEntry spEntry)
        {
            ViewEvent result = auditLogHelper.CreateAuditEvent<ViewEvent>(spEntry);
            result.Url = auditLogHelper.GetDefaultUrl(spEntry);
            return result;
        }

        private ViewEvent GetListViewEvent(SPAuditEntry spEntry, ListEntryItem list)
        {
            // The list's own ItemType is passed in, and WebSite is stored below as the web's id
            // only, with its URL kept alongside.
            ListViewEvent result = auditLogHelper.CreateAuditEvent<ListViewEvent>(spEntry, list.ItemType);
            result.Url = auditLogHelper.GetDefaultUrl(spEntry);
            result.DisplayName = list.Title;
            result.Template = list.Template;
            result.RootFolderUrl = list.RootFolderUrl;
            result.WebSite = list.WebSite.Id;
            result.WebSiteUrl = list.WebSiteUrl;
            return result;
        }

        private ViewEvent GetListItemViewEvent(SPAuditEntry spEntry, ListItemEntryItem listItem)
        {
            // listItem.ItemType is Document for documents and ListItem otherwise, so the same
            // builder serves both.
            ListItemViewEvent result = auditLogHelper.CreateAuditEvent<ListItemViewEvent>(spEntry, listItem.ItemType);
            result.WebSite = listItem.List.WebSiteKey.Id;
            result.WebSiteUrl = listItem.WebSiteUrl;
            result.List = listItem.List.Id;
            result.ListTitle = listItem.ListTitle;
            result.DisplayName = listItem.DisplayName;
            result.ListTemplate = listItem.ListTemplate;
            result.Url = auditLogHelper.GetDefaultUrl(spEntry);
            return result;
        }

    }
}
