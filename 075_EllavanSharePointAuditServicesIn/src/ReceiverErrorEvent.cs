using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Reports a failure of the event receivers themselves (for example a dropped queue) against
	/// a site collection; it carries a message and no object.
	/// </summary>
	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ReceiverErrorEvent : Event
	{
		public ReceiverErrorEvent(SiteKey id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			Id = id;
		}

		[DataMember(IsRequired = true)]
		public SiteKey Id { get; set; }

		[DataMember]
		public string Message { get; set; }

		[XmlIgnore]
		public override SiteKey SiteKey
		{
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
