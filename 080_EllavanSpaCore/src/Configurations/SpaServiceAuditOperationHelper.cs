/*
 * Translates each of the four level-specific audit operation enums into the general AuditOperation
 * value. The four lookup tables are built once, on first use of the class, by
 * EnumExtensions.GetMappedValues, and each GetNativeOperation overload looks its argument up in
 * the matching table through GetKeyValue. The tables are static and never written after
 * initialization, so all callers share them.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public static class SpaServiceAuditOperationHelper
    {
        /// <summary>
        /// Built in the static initializer, so a failure in GetMappedValues surfaces on the first
        /// use of any member of this class.
        /// </summary>
        private static readonly IDictionary<SiteAuditOperation, AuditOperation> _siteAuditOperations =
            EnumExtensions.GetMappedValues<SiteAuditOperation, AuditOperation>();

        private static readonly IDictionary<WebAuditOperation, AuditOperation> _webAuditOperations =
            EnumExtensions.GetMappedValues<WebAuditOperation, AuditOperation>();

        private static readonly IDictionary<ListAuditOperation, AuditOperation> _listAuditOperations =
            EnumExtensions.GetMappedValues<ListAuditOperation, AuditOperation>();

        private static readonly IDictionary<ItemAuditOperation, AuditOperation> _itemAuditOperations =
            EnumExtensions.GetMappedValues<ItemAuditOperation, AuditOperation>();

        public static AuditOperation GetNativeOperation(this SiteAuditOperation operation)
        {
            // Passes a label naming the table alongside the key; the other overloads do the same
            // with their own labels.
            return _siteAuditOperations.GetKeyValue(operation, "SiteOperations");
        }

        public static AuditOperation GetNativeOperation(this WebAuditOperation operation)
        {
            return _webAuditOperations.GetKeyValue(operation, "WebOperations");
        }

        public static AuditOperation GetNativeOperation(this ListAuditOperation operation)
        {
            return _listAuditOperations.GetKeyValue(operation, "ListOperations");
        }

        public static AuditOperation GetNativeOperation(this ItemAuditOperation operation)
        {
            return _itemAuditOperations.GetKeyValue(operation, "ItemOperations");
        }
    }
}
