/*
 * A SharePoint audit item for a single list item that adds a set of monitored item operations,
 * each an operation paired with a filter. Constructors and the deserialization callback make sure
 * the set exists, and clones get their own set holding the same values. All three visitor entry
 * points route through one method that hands this instance to the visitor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	[DataContract(
		Namespace = "http://ellavan.example/SharePoint/schemas"
	)]
	public sealed class ListItemAuditItem : SharePointAuditItem, ICloneable<ListItemAuditItem>
	{
		private HashSet<AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters>> itemAuditOperations;
		[DataMember]
		[XmlArrayItem(ElementName = "Item")]
		public HashSet<AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters>> ItemAuditOperations
		{
			get { return itemAuditOperations; }
		}

		public ListItemAuditItem()
		{
			Init();
		}
		public ListItemAuditItem(ListItemAuditItem source)
			: base(source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			Init();
			// Init has just given the copy a new set, so later changes to the clone's operations
			// never reach the source.
			ItemAuditOperations.AddRange(source.ItemAuditOperations);
		}

		public override void ClearMonitoredOperations()
		{
			base.ClearMonitoredOperations();
			itemAuditOperations.Clear();
		}

		public override void Accept(IAuditItemVisitor visitor)
		{
			AcceptCore(visitor);
		}

		public override void AcceptMonitoringItemVisitor(IMonitoredAuditItemVisitor visitor)
		{
			AcceptCore(visitor);
		}

		public override void AcceptSharePointItemVisitor(ISharePointAuditItemVisitor visitor)
		{
			AcceptCore(visitor);
		}

		/// <summary>
		/// Each visitor type arrives here as ISharePointAuditItemVisitor. A null visitor throws
		/// before any visit.
		/// </summary>
		private void AcceptCore(ISharePointAuditItemVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(this);
		}

		public override bool IsEmpty
		{
			// Empty only when the base reports nothing monitored and no item operations are
			// present.
			get { return base.IsEmpty && !ShouldSerializeItemAuditOperations(); }
		}

		private void Init()
		{
			itemAuditOperations = AuditOperationModelHelper.CreateDefaultHashSet<ItemAuditOperation, ItemLevelItemOperationFilters>();
		}

		public bool ShouldSerializeItemAuditOperations()
		{
			return ItemAuditOperations.Count > 0;
		}

		public void ResetItemAuditOperations()
		{
			itemAuditOperations = new HashSet<AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters>>();
		}

		[OnDeserializing]
		private void OnDeserialized(StreamingContext ctx)
		{
			// DataContract deserialization does not run constructors, so the field can be null
			// here; it gets an empty set so later reads never see null.
			if (itemAuditOperations == null)
				ResetItemAuditOperations();
		}

		public ListItemAuditItem Clone()
		{
			return new ListItemAuditItem(this);
		}
	}
}
