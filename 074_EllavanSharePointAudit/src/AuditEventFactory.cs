/*
 * Turns a SharePoint audit entry into an EventData record by one of two paths. Entries that
 * AuditLogManager.IsNativeAuditEvent accepts are built field by field into a CustomSPEvent from
 * the entry and from LogHelper lookups. All other entries carry a JSON Event in their EventData,
 * which is read back with the same serializer that SerializeEvent uses. LogHelper must be set
 * before Create is called, since both paths read it.
 */
using System;
using System.Text;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Microsoft.SharePoint;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
    internal class AuditEventFactory : IContextCreationPolicy<EventData, SPAuditEntry>
    {
        public AuditEventFactory(Encoding encoding)
        {
            serializer = new DataContractHelper<Event>(encoding);
        }

        public EventData Create(SPAuditEntry entry)
        {
            // Checked up front because both branches call LogHelper; failing here gives a named
            // error instead of a null dereference partway through building the record.
            if (LogHelper == null)
            {
                throw new InvalidOperationException("LogHelper is null");
            }

            EventData data;
            if (AuditLogManager.IsNativeAuditEvent(entry))
            {
                CustomEventName eventName;
                // string.Equals here is an ordinal, case-sensitive match. Only these two exact
                // names are mapped, and any other native entry reaches the throw below.
                if (string.Equals(entry.EventName, "Item declared as a record"))
                {
                    eventName = CustomEventName.Declare;
                }
                else if (string.Equals(entry.EventName, "Item undeclared as a record"))
                {
                    eventName = CustomEventName.Undeclare;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("eventName = {0} not supported", entry.EventName));
                }

                var user = LogHelper.GetSharePointUser(entry.UserId);
                // When the user cannot be resolved, both login and display name become empty; the
                // login name also fills UserDisplayName.
                var loginName = user != null ? user.LoginName : string.Empty;
                CustomSPEvent newRecord = new CustomSPEvent(LogHelper.GetWebSiteKey(), entry.ItemId)
                {
                    WebApplicationUrl = LogHelper.GetWebApplicationUrl(),
                    SiteUrl = LogHelper.GetSiteUrl(),
                    Url = LogHelper.GetDefaultUrl(entry),
                    DocLocation = entry.DocLocation,
                    ItemType = AuditLogUtils.ConvertType(entry.ItemType),
                    Time = AuditLogHelper.GetEventTime(entry),
                    UserLogin = loginName,
                    UserDisplayName = loginName,
                    EventName = eventName
                };

                data = new EventData(newRecord);

            }
            else
            {
                // Non-native entries must hold JSON in the Event data contract form with this
                // factory's encoding; only SiteUrl is overwritten after reading.
                Event newRecord = serializer.DeserializeFromJson(entry.EventData);
                newRecord.SiteUrl = LogHelper.GetSiteUrl();
                data = new EventData(newRecord);
            }

            // Set on both paths from the entry's own event time, so for native events it equals
            // the Time field set above.
            data.DatabaseTime = AuditLogHelper.GetEventTime(entry);
            return data;
        }

        public string SerializeEvent(Event source)
        {
            return serializer.SerializeToJson(source);
        }

        private readonly DataContractHelper<Event> serializer;

        public AuditLogHelper LogHelper { get; set; }
    }
}
