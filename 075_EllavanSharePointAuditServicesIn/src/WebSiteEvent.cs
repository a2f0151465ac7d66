/*
 * Records an audit event on a web site within a site collection, with its key, parent identifier,
 * operation and descriptive fields, and dispatches itself to a context visitor.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class WebSiteEvent : Event
	{
		public WebSiteEvent(WebSiteKey id, WebAuditOperation operation)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			Id = id;
			Operation = operation;
		}

		[DataMember(IsRequired = true)]
		public WebSiteKey Id { get; set; }

		[DataMember(IsRequired = true)]
		public Guid ParentId { get; set; }

		[DataMember(IsRequired = true)]
		public WebAuditOperation Operation { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public string Template { get; set; }

		[DataMember]
		public string RelativeUrl { get; set; }

		[DataMember]
		public string NewRelativeUrl { get; set; }

		[XmlIgnore]
		public override SiteKey SiteKey
		{
			get
			{
				// Id can still be null after deserialization or a later assignment, because only
				// the constructor checks it, so the derived site key falls back to null instead of
				// throwing.
				if (Id == null)
				{
					return null;
				}
				return Id.SiteKey;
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
