/*
 * Wraps the monitored farm as an optional FarmAuditItem. Clone and the copy constructor copy the
 * farm through its own Clone, and a null farm stays null and is left out of the XML.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	[DataContract]
	public class MonitoredConfiguration : ICloneable<MonitoredConfiguration>
	{
		#region Constructors

		public MonitoredConfiguration()
		{
			Farm = null;
		}

		public MonitoredConfiguration(MonitoredConfiguration source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			Farm = source.Farm != null ? source.Farm.Clone() : null;
		}

		#endregion

		#region Properties

		[DataMember(Name = "Farm")]
		[XmlElement(ElementName = "Farm")]
		public FarmAuditItem Farm { get; set; }

		#endregion

		#region ICloneable<MonitoredConfiguration> Members

		public MonitoredConfiguration Clone()
		{
			return new MonitoredConfiguration(this);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// XmlSerializer calls this by its naming convention, so the Farm element is written only
		/// when Farm is set.
		/// </summary>
		public bool ShouldSerializeFarm()
		{
			return Farm != null;
		}

		#endregion
	}
}
