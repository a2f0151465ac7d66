using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// The base of the content events the receivers raise and the event service takes; every
	/// concrete event must be listed here, or the serializer rejects it when it arrives as an Event.
	/// </summary>
	[DataContract]
	[KnownType(typeof(SiteCollectionEvent))]
	[KnownType(typeof(WebSiteEvent))]
	[KnownType(typeof(ListEvent))]
	[KnownType(typeof(ListItemAddedEvent))]
	[KnownType(typeof(ListItemDeletedEvent))]
	[KnownType(typeof(ListItemUpdatedEvent))]
	[KnownType(typeof(ListItemFileConvertedEvent))]
	[KnownType(typeof(ListItemFileMovedEvent))]
	[KnownType(typeof(ListItemCheckedInEvent))]
	[KnownType(typeof(ListItemCheckedOutEvent))]
	[KnownType(typeof(ListItemUncheckedOutEvent))]
	[KnownType(typeof(ListItemAttachmentAddedEvent))]
	[KnownType(typeof(ListItemAttachmentDeletedEvent))]
	[KnownType(typeof(CustomSPEvent))]
	[KnownType(typeof(ReceiverErrorEvent))]
	public abstract class Event
	{
		/// <summary>
		/// Null when the event belongs to no request.
		/// </summary>
		[DataMember]
		public Guid? CorrelationId { get; set; }

		[DataMember(IsRequired = true)]
		public DateTime Time { get; set; }

		[DataMember]
		public string Url { get; set; }

		[DataMember]
		public string UserLogin { get; set; }

		[DataMember]
		public string UserDisplayName { get; set; }

		[DataMember]
		public string UserHostAddress { get; set; }

		[DataMember]
		public string MacAddress { get; set; }

		[DataMember]
		public string WebApplicationUrl { get; set; }

		[DataMember]
		public string SiteUrl { get; set; }

		/// <summary>
		/// The site collection the event belongs to, derived from each event's own key.
		/// </summary>
		[XmlIgnore]
		public abstract SiteKey SiteKey { get; }

		/// <summary>
		/// Double dispatch: each subclass calls the Visit overload for its own type.
		/// </summary>
		public abstract void AcceptVisitor<TContext>(TContext context, IContextEventVisitor<TContext> visitor);
	}
}
