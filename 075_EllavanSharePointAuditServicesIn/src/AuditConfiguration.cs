using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// The audit settings the SharePoint side keeps: one entry per site collection, each holding
	/// its webs, lists and items. Also stored as XML by the SharePoint side.
	/// </summary>
	[DataContract]
	public class AuditConfiguration
	{
		private HashSet<SiteAuditConfiguration> siteConfigurations;

		public AuditConfiguration()
		{
			ResetSiteConfigurations();
		}

		/// <summary>
		/// Each site configuration goes through its own copy constructor, so the copy shares no
		/// mutable sets with the source.
		/// </summary>
		public AuditConfiguration(AuditConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			siteConfigurations = Utils.CreateHashSet(other.SiteConfigurations.Select(i => new SiteAuditConfiguration(i)));
		}

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<SiteAuditConfiguration> SiteConfigurations
		{
			get
			{
				return siteConfigurations;
			}
		}

		public bool ShouldSerializeSiteConfigurations()
		{
			return SiteConfigurations.Count > 0;
		}

		public void ResetSiteConfigurations()
		{
			siteConfigurations = new HashSet<SiteAuditConfiguration>();
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (siteConfigurations == null)
			{
				ResetSiteConfigurations();
			}
		}
	}
}
