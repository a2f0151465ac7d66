/*
 * Adds GetNativeOperation extension methods that translate the site, web, list, item and custom
 * audit operation enums into the common AuditOperation enum. Each overload looks up its value in a
 * dictionary that EnumExtensions.GetMappedValues builds once, when the class is first initialized.
 * GetKeyValue turns a missing entry into an exception.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	public static class WebServiceAuditOperationHelper
	{
		public static AuditOperation GetNativeOperation(this SiteAuditOperation operation)
		{
			return GetKeyValue(siteOperationsMap, operation, "Invalid site audit operation.");
		}

		public static AuditOperation GetNativeOperation(this WebAuditOperation operation)
		{
			return GetKeyValue(webOperationsMap, operation, "Invalid web audit operation.");
		}

		public static AuditOperation GetNativeOperation(this ListAuditOperation operation)
		{
			return GetKeyValue(listOperationsMap, operation, "Invalid list audit operation.");
		}

		public static AuditOperation GetNativeOperation(this ItemAuditOperation operation)
		{
			return GetKeyValue(itemOperationsMap, operation, "Invalid list item audit operation.");
		}

		public static AuditOperation GetNativeOperation(this CustomEventName operation)
		{
			return GetKeyValue(customOperationsMap, operation, "Invalid list item audit operation.");
		}

		/// <summary>
		/// Static initializers run before any GetNativeOperation call can use these maps, even
		/// though they are declared after the methods.
		/// </summary>
		private static readonly IDictionary<SiteAuditOperation, AuditOperation> siteOperationsMap = EnumExtensions.GetMappedValues<SiteAuditOperation, AuditOperation>();
		private static readonly IDictionary<WebAuditOperation, AuditOperation> webOperationsMap = EnumExtensions.GetMappedValues<WebAuditOperation, AuditOperation>();
		private static readonly IDictionary<ListAuditOperation, AuditOperation> listOperationsMap = EnumExtensions.GetMappedValues<ListAuditOperation, AuditOperation>();
		private static readonly IDictionary<ItemAuditOperation, AuditOperation> itemOperationsMap = EnumExtensions.GetMappedValues<ItemAuditOperation, AuditOperation>();
		private static readonly IDictionary<CustomEventName, AuditOperation> customOperationsMap = EnumExtensions.GetMappedValues<CustomEventName, AuditOperation>();

		private static TValue GetKeyValue<TKey, TValue>(IDictionary<TKey, TValue> map, TKey key, string keyNotFoundMessage)
		{
			if (map == null)
			{
				throw new ArgumentNullException("map");
			}
			TValue result;
			// Any value without a mapping, such as an integer cast to the enum that matches no
			// member, ends here with ArgumentOutOfRangeException instead of a default
			// AuditOperation.
			if (!map.TryGetValue(key, out result))
			{
				throw new ArgumentOutOfRangeException(keyNotFoundMessage);
			}
			return result;
		}
	}
}
