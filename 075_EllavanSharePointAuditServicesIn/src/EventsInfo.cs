using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Events info.
	/// </summary>
	[DataContract]
	public class EventsInfo
	{
		/// <summary>
		/// Count starts at 0; callers raise it as they find more events with the same Time.
		/// </summary>
		public EventsInfo(DateTime time)
		{
			this.Time = time;
			this.Count = 0;
		}

		/// <summary>
		/// The event time.
		/// </summary>
		[DataMember(IsRequired = true)]
		public DateTime Time
		{
			get;
			set;
		}

		/// <summary>
		/// The events count with provided time.
		/// </summary>
		[DataMember(IsRequired = true)]
		public UInt32 Count
		{
			get;
			set;
		}
	}
}
