using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// An event SharePoint writes itself (declared or undeclared as a record), keyed by the web
	/// site it was read from and the item it names.
	/// </summary>
	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class CustomSPEvent : Event
	{
		public CustomSPEvent(WebSiteKey webSiteKey, Guid itemId)
		{
			if (webSiteKey == null)
			{
				throw new ArgumentNullException("webSiteKey");
			}
			WebSiteKey = webSiteKey;
			ItemId = itemId;
		}

		[DataMember(IsRequired = true)]
		public WebSiteKey WebSiteKey { get; set; }

		[DataMember(IsRequired = true)]
		public Guid ItemId { get; set; }

		[DataMember(IsRequired = true)]
		public CustomEventName EventName { get; set; }

		[DataMember]
		public AuditEventItemType ItemType { get; set; }

		[DataMember]
		public string DocLocation { get; set; }

		[XmlIgnore]
		public override SiteKey SiteKey
		{
			get
			{
				if (WebSiteKey == null)
				{
					return null;
				}
				return WebSiteKey.SiteKey;
			}
		}

		public override void AcceptVisitor<TContext>(TContext context, IContextEventVisitor<TContext> visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(context, this);
		}
	}
}
