/*
 * Converts CustomAuditItem objects to and from the attributes of one selected-audit-item node: Url
 * as a string, ObjectType as an enum and AuditType as an enum encoded as UInt64. Serialize and
 * Deserialize use the same three keys, so an item written by one can be read back by the other.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Core.Common.Configurations
{
	public class CustomAuditItemSerializer
	{
		public void Serialize(IACNode dest, CustomAuditItem source)
		{
			if (dest == null) throw new ArgumentNullException(nameof(dest));
			if (source == null) throw new ArgumentNullException(nameof(source));

			dest.SetAttribute(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Item.Url, source.Url);
			dest.SerializeEnum(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Item.ObjectType, source.ObjectType);
			// AuditType is written as an unsigned 64-bit number, matching DeserializeEnumAsUInt64
			// on the read side.
			dest.SerializeEnumAsUInt64(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Item.AuditType, source.AuditType);
		}

		public SharePointAuditTypes DefaultAuditType { get; set; }

		public CustomAuditItem Deserialize(IACNode source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			// The reads for Url and ObjectType pass no fallback value.
			var type = source.DeserializeEnumAsUInt64<SharePointAuditTypes>(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Item.AuditType);

			return new CustomAuditItem(
			source.GetAttributeString(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Item.Url),
			source.DeserializeEnum<SharePointObjectType>(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Item.ObjectType),
			type);

		}
	}
}
