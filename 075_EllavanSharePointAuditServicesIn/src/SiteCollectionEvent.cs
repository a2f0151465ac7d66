/*
 * Records an audit event on a site collection, carrying its key, the operation, and optional URL
 * and title details, and dispatches itself to a context visitor.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class SiteCollectionEvent : Event
	{
		/// <summary>
		/// Only this constructor rejects a null key; the Id setter accepts one.
		/// </summary>
		public SiteCollectionEvent(SiteKey id, SiteAuditOperation operation)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			Id = id;
			Operation = operation;
		}

		[DataMember(IsRequired = true)]
		public SiteKey Id { get; set; }

		[DataMember(IsRequired = true)]
		public SiteAuditOperation Operation { get; set; }

		[DataMember]
		public string RelativeUrl { get; set; }

		[DataMember]
		public string NewRelativeUrl { get; set; }

		[DataMember]
		public string Title { get; set; }

		[XmlIgnore]
		public override SiteKey SiteKey
		{
			// The event's own key is its site key, and XmlIgnore keeps this derived value out of
			// XML output.
			get { return Id; }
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
