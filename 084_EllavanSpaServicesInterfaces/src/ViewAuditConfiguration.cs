/*
 * Two flags for view auditing and for whether it covers child web sites; both start false, and the
 * copy constructor copies both.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	[DataContract]
	public class ViewAuditConfiguration
	{
		public ViewAuditConfiguration()
		{
			Enabled = false;
			AuditChildWebSites = false;
		}

		public ViewAuditConfiguration(ViewAuditConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			Enabled = other.Enabled;
			AuditChildWebSites = other.AuditChildWebSites;
		}

		[DataMember]
		public bool Enabled { get; set; }

		[DataMember]
		public bool AuditChildWebSites { get; set; }
	}
}
