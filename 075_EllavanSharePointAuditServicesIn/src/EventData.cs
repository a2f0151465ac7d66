using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// One content event read from the audit log, with the time the database recorded it.
	/// </summary>
	[DataContract]
	public class EventData
	{
		public EventData(Event source)
		{
			Event = source;
		}

		[DataMember(IsRequired = true)]
		public Event Event { get; set; }

		/// <summary>
		/// The audit log's own time of the entry; the reader takes its position from it.
		/// </summary>
		[DataMember(IsRequired = true)]
		public DateTime DatabaseTime { get; set; }
	}

	/// <summary>
	/// Contains content events.
	/// </summary>
	[DataContract]
	public class AuditEventCollection : EventCollection<EventData, CustomSharePointEvent>
	{ }

	/// <summary>
	/// Contains view events.
	/// </summary>
	[DataContract]
	public class ViewEventCollection : EventCollection<ViewEvent, CustomSharePointEvent>
	{ }
}
