/*
 * Maps SharePoint audit item types to the program's AuditEventItemType through a table built once
 * from EnumExtensions.GetMappedValues; lookups pass through Utils.GetKeyValue with the message
 * "Invalid item type.".
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Microsoft.SharePoint;
using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit
{
    internal static class AuditLogUtils
    {
        #region Member Variables
        private static readonly IDictionary<SPAuditItemType, AuditEventItemType> itemTypeMap = EnumExtensions.GetMappedValues<SPAuditItemType, AuditEventItemType>();
        #endregion

        public static AuditEventItemType ConvertType(SPAuditItemType itemType)
        {
            return Utils.GetKeyValue(itemTypeMap, itemType, "Invalid item type.");
        }

    }
}
