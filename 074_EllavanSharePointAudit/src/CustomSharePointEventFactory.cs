/*
 * Copies the raw fields of a SharePoint audit entry into a new CustomSharePointEvent, keeping
 * EventData as the unparsed string. Create allocates the event and SetProperties fills it;
 * SetProperties is protected so that derived factories can reuse the same copying. The time comes
 * from AuditLogHelper.GetEventTime rather than straight from the entry.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;

using Microsoft.SharePoint;

using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
    class CustomSharePointEventFactory : IContextCreationPolicy<CustomSharePointEvent, SPAuditEntry>
    {
        public CustomSharePointEvent Create(SPAuditEntry context)
        {
            CustomSharePointEvent result = new CustomSharePointEvent();
            SetProperties(result, context);
            return result;
        }

        protected void SetProperties(CustomSharePointEvent dest, SPAuditEntry entry)
        {
            dest.ItemId = entry.ItemId;
            dest.ItemType = GetItemType(entry.ItemType);
            dest.UserId = entry.UserId;
            dest.DocLocation = entry.DocLocation;
            dest.DatabaseTime = AuditLogHelper.GetEventTime(entry);

            // Copied as-is; nothing here reads or checks its contents.
            dest.EventData = entry.EventData;
        }

        /// <summary>
        /// A fixed switch rather than a lookup table: each listed SharePoint type maps to the
        /// same-named value, and any other type maps to Unknown instead of failing.
        /// </summary>
        private static AuditEventItemType GetItemType(SPAuditItemType itemType)
        {
            switch (itemType)
            {
                case SPAuditItemType.Site:
                    return AuditEventItemType.Site;
                case SPAuditItemType.Web:
                    return AuditEventItemType.Web;
                case SPAuditItemType.List:
                    return AuditEventItemType.List;
                case SPAuditItemType.Folder:
                    return AuditEventItemType.Folder;
                case SPAuditItemType.ListItem:
                    return AuditEventItemType.ListItem;
                case SPAuditItemType.Document:
                    return AuditEventItemType.Document;
                default:
                    return AuditEventItemType.Unknown;
            }
        }
    }
}
