/*
 * Maps SecurityEventType values to SharePoint audit event types using a table built once from
 * EnumExtensions.GetMappedValues, with each lookup passing through Utils.GetKeyValue and the
 * message "Invalid audit entry type.".
 */
using System.Collections.Generic;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Microsoft.SharePoint;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
    static class SecurityEventTypeConverter
    {
        private static readonly IDictionary<SecurityEventType, SPAuditEventType> eventTypeMap = EnumExtensions.GetMappedValues<SecurityEventType, SPAuditEventType>();

        public static SPAuditEventType ConvertType(SecurityEventType entryType)
        {
            return Utils.GetKeyValue(eventTypeMap, entryType, "Invalid audit entry type.");
        }
    }
}
