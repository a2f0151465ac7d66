/*
 * Converts audit operation enums between this namespace's types and the same-named types in
 * Ellavan.SharePoint.Audit.Services.Interfaces, for six families: general, site, web, list, item
 * and security operations. Each family has a forward dictionary and a reverse dictionary, built
 * once when the class is first used by EnumExtensions.GetMappedValues. Every ConvertOperation
 * overload is a single GetKeyValue lookup that also passes its own method name. The argument's
 * enum type decides by overload resolution which map, and so which direction, is used.
 */
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public static class AuditOperationConverter
    {
        /// <summary>
        /// Forward maps go from the local enum to the service enum and reverse maps go back; each
        /// is built by its own GetMappedValues call. All of them are filled during type
        /// initialization, so an exception there would make every member of the class unusable.
        /// </summary>
        private static readonly IDictionary<AuditOperation,Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation> _operation = EnumExtensions.GetMappedValues<AuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation>();
        private static readonly IDictionary<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation, AuditOperation> _operationReverse = EnumExtensions.GetMappedValues<Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation, AuditOperation>();

        private static readonly IDictionary<SiteAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.SiteAuditOperation> _siteOperation = EnumExtensions.GetMappedValues<SiteAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.SiteAuditOperation>();
        private static readonly IDictionary<Ellavan.SharePoint.Audit.Services.Interfaces.SiteAuditOperation, SiteAuditOperation> _siteOperationReverse = EnumExtensions.GetMappedValues<Ellavan.SharePoint.Audit.Services.Interfaces.SiteAuditOperation, SiteAuditOperation>();

        private static readonly IDictionary<WebAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation> _webOperation = EnumExtensions.GetMappedValues<WebAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation>();
        private static readonly IDictionary<Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation, WebAuditOperation> _webOperationReverse = EnumExtensions.GetMappedValues<Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation, WebAuditOperation>();

        private static readonly IDictionary<ListAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.ListAuditOperation> _listOperation = EnumExtensions.GetMappedValues<ListAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.ListAuditOperation>();
        private static readonly IDictionary<Ellavan.SharePoint.Audit.Services.Interfaces.ListAuditOperation, ListAuditOperation> _listOperationReverse = EnumExtensions.GetMappedValues<Ellavan.SharePoint.Audit.Services.Interfaces.ListAuditOperation, ListAuditOperation>();

        private static readonly IDictionary<ItemAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.ItemAuditOperation> _itemOperation = EnumExtensions.GetMappedValues<ItemAuditOperation, Ellavan.SharePoint.Audit.Services.Interfaces.ItemAuditOperation>();
        private static readonly IDictionary<Ellavan.SharePoint.Audit.Services.Interfaces.ItemAuditOperation, ItemAuditOperation> _itemOperationReverse = EnumExtensions.GetMappedValues<Ellavan.SharePoint.Audit.Services.Interfaces.ItemAuditOperation, ItemAuditOperation>();

        /// <summary>
        /// Security operations follow the same forward and reverse pattern as the five operation
        /// families above.
        /// </summary>
        private static readonly IDictionary<SecurityOperations, Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations> _securityOperation = EnumExtensions.GetMappedValues<SecurityOperations, Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations>();
        private static readonly IDictionary<Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations, SecurityOperations> _securityOperationReverse = EnumExtensions.GetMappedValues<Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations, SecurityOperations>();

        /// <summary>
        /// Site operations, local to service; a value missing from the map is dealt with inside
        /// GetKeyValue, which also gets the method name, not here.
        /// </summary>
        public static Ellavan.SharePoint.Audit.Services.Interfaces.SiteAuditOperation ConvertOperation(SiteAuditOperation operation)
            => _siteOperation.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Reverse of the site conversion, selected by overload resolution on the service enum
        /// type.
        /// </summary>
        public static SiteAuditOperation ConvertOperation(Ellavan.SharePoint.Audit.Services.Interfaces.SiteAuditOperation operation)
            => _siteOperationReverse.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Web operations, local to service.
        /// </summary>
        public static Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation ConvertOperation(WebAuditOperation operation)
            => _webOperation.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Web operations, service back to local.
        /// </summary>
        public static WebAuditOperation ConvertOperation(Ellavan.SharePoint.Audit.Services.Interfaces.WebAuditOperation operation)
            => _webOperationReverse.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// List operations, local to service.
        /// </summary>
        public static Ellavan.SharePoint.Audit.Services.Interfaces.ListAuditOperation ConvertOperation(ListAuditOperation operation)
            => _listOperation.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// List operations, service back to local.
        /// </summary>
        public static ListAuditOperation ConvertOperation(Ellavan.SharePoint.Audit.Services.Interfaces.ListAuditOperation operation)
            => _listOperationReverse.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Item operations, local to service.
        /// </summary>
        public static Ellavan.SharePoint.Audit.Services.Interfaces.ItemAuditOperation ConvertOperation(ItemAuditOperation operation)
            => _itemOperation.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Item operations, service back to local.
        /// </summary>
        public static ItemAuditOperation ConvertOperation(Ellavan.SharePoint.Audit.Services.Interfaces.ItemAuditOperation operation)
            => _itemOperationReverse.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// General operations, service to local; this pair lists the reverse direction first,
        /// unlike the other families.
        /// </summary>
        public static AuditOperation ConvertOperation(Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation operation)
            => _operationReverse.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// General operations, local enum to service enum.
        /// </summary>
        public static Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation ConvertOperation(AuditOperation operation)
            => _operation.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Security operations, local to service.
        /// </summary>
        public static Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations ConvertOperation(SecurityOperations operation)
            => _securityOperation.GetKeyValue(operation, nameof(ConvertOperation));

        /// <summary>
        /// Security operations, service back to local.
        /// </summary>
        public static SecurityOperations ConvertOperation(Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations operation)
            => _securityOperationReverse.GetKeyValue(operation, nameof(ConvertOperation));
    }
}
