using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Contains events.
	/// </summary>
	[DataContract]
	public class EventCollection<T, TCustomType>
	{
		/// <summary>
		/// Both collections start empty and HasMoreItems starts false, so a new instance reads as a
		/// complete, empty page.
		/// </summary>
		public EventCollection()
		{
			this.ResetItems();
			this.ResetCustomItems();
			this.HasMoreItems = false;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the collection has more items.
		/// </summary>
		[DataMember]
		public Boolean HasMoreItems
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a <see cref="EventsInfo"/> object, indicating service reached limits on SearchAuditEvent method, if amount of results
		/// more than provided into SearchAuditEvent method input.
		/// The service reached limits on SearchAuditEvent method without returning at least one item or the specified search criteria match multiple events 
		/// with the same event time.
		/// </summary>
		[DataMember]
		public EventsInfo LastEventsInfo
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a collection of events.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public Collection<T> Items
		{
			get { return this.items; }
		}

		/// <summary>
		/// Holds the raw events that travel next to the typed ones in Items.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public Collection<TCustomType> CustomItems
		{
			get { return customItems; }
		}

		/// <summary>
		/// An empty collection is left out of the output; OnDeserializing puts an empty one back,
		/// so Items and CustomItems are never null after a read.
		/// </summary>
		public bool ShouldSerializeItems()
		{
			return this.Items.Count > 0;
		}

		public void ResetItems()
		{
			this.items = new Collection<T>();
		}

		public bool ShouldSerializeCustomItems()
		{
			return this.CustomItems.Count > 0;
		}

		public void ResetCustomItems()
		{
			this.customItems = new Collection<TCustomType>();
		}

		/// <summary>
		/// Runs before members are read, because deserialization skips the constructor and the
		/// collection getters would otherwise return null.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (this.items == null)
			{
				this.ResetItems();
			}

			if (this.customItems == null)
			{
				this.ResetCustomItems();
			}
		}

		private Collection<T> items;
		private Collection<TCustomType> customItems;
	}
}
