using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ListEvent : Event
	{
		public ListEvent(ListKey id, ListAuditOperation operation)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			Id = id;
			Operation = operation;
		}

		[DataMember(IsRequired = true)]
		public ListKey Id { get; set; }

		[DataMember(IsRequired = true)]
		public ListAuditOperation Operation { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public string Template { get; set; }

		[DataMember]
		public string WebUrl { get; set; }

		/// <summary>
		/// Derived from Id; null while Id or its web key is unset.
		/// </summary>
		[XmlIgnore]
		public override SiteKey SiteKey
		{
			get
			{
				if (Id == null || Id.WebSiteKey == null)
				{
					return null;
				}
				return Id.WebSiteKey.SiteKey;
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
