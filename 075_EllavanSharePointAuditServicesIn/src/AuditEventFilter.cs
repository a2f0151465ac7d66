using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.Audit;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Search parameters for the events of one site collection: a time range, a row limit, the
	/// webs, lists and items asked for, and the omit rules to leave out.
	/// </summary>
	[DataContract]
	public class AuditEventFilter
	{
		/// <summary>
		/// Starts with no keys and no rules.
		/// </summary>
		public AuditEventFilter(SiteKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			this.SiteKey = key;
			this.ResetKeys();
			this.AuditEventExcludeFilter = new AuditEventExcludeFilter();
		}

		[DataMember(IsRequired = true)]
		public SiteKey SiteKey { get; set; }

		[DataMember(IsRequired = true)]
		public DateTime StartRange { get; set; }

		[DataMember(IsRequired = true)]
		public DateTime EndRange { get; set; }

		[DataMember(IsRequired = true)]
		public uint RowLimit { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<WebSiteKey> WebSiteKeys
		{
			get { return this.webSiteKeys; }
		}

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<ListKey> ListKeys
		{
			get { return this.listKeys; }
		}

		[DataMember(IsRequired = false, EmitDefaultValue = true)]
		public HashSet<ListItemKey> ListItemKeys
		{
			get { return this.listItemKeys; }
		}

		[DataMember]
		public AuditEventExcludeFilter AuditEventExcludeFilter { get; set; }

		private void ResetKeys()
		{
			this.webSiteKeys = new HashSet<WebSiteKey>();
			this.listKeys = new HashSet<ListKey>();
			this.listItemKeys = new HashSet<ListItemKey>();
		}

		/// <summary>
		/// The constructor does not run on deserialization, so this hook keeps the sets non-null.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			this.ResetKeys();
		}

		private HashSet<WebSiteKey> webSiteKeys;
		private HashSet<ListKey> listKeys;
		private HashSet<ListItemKey> listItemKeys;
	}

	/// <summary>
	/// Search parameters for <see cref="ViewEventCollection"/>.
	/// </summary>
	[DataContract]
	public class ViewEventFilter : AuditEventFilter
	{
		public ViewEventFilter(SiteKey key) : base(key)
		{
			this.ViewEventExcludeFilter = new ViewEventExcludeFilter();
		}

		[DataMember]
		public ViewEventExcludeFilter ViewEventExcludeFilter { get; set; }
	}
}
