/*
 * Holds whether SharePoint event retention is on and for how long; it starts disabled with a zero
 * period.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	[DataContract]
	public class SharePointEventRetention
	{
		public SharePointEventRetention()
		{
			Enabled = false;
			Period = new TimeSpan(0);
		}

		public SharePointEventRetention(SharePointEventRetention other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Enabled = other.Enabled;
			Period = other.Period;
		}

		[DataMember]
		public bool Enabled { get; set; }

		[XmlIgnore]
		public TimeSpan Period
		{
			get;
			set;
		}

		/// <summary>
		/// Both serializers carry Period as ticks, so a one-day period travels as 864000000000.
		/// </summary>
		[XmlElement("Period")]
		[DataMember]
		public long PeriodTicks
		{
			get
			{
				return Period.Ticks;
			}

			set
			{
				Period = new TimeSpan(value);
			}
		}
	}
}
