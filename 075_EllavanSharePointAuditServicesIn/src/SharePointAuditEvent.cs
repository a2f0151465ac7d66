using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// The base for every typed audit event; all members are required on the wire.
	/// </summary>
	[DataContract]
	public class SharePointAuditEvent
	{
		/// <summary>
		/// Gets or sets the object Id.
		/// </summary>
		[DataMember(IsRequired = true)]
		public System.Guid ItemId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the object type.
		/// </summary>
		[DataMember(IsRequired = true)]
		public AuditEventItemType ItemType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a <see cref="SharePointUser"/> object.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointUser User
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the URL of the web application related to the audit event.
		/// </summary>
		[DataMember(IsRequired = true)]
		public String WebApplicationUrl
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the URL of the site collection related to the audit event.
		/// </summary>
		[DataMember(IsRequired = true)]
		public String SiteUrl
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the event time.
		/// </summary>
		[DataMember(IsRequired = true)]
		public DateTime Time
		{
			get;
			set;
		}
	}
}
