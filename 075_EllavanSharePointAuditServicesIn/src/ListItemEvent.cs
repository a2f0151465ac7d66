using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// The base of the list item events; each subclass fixes its operation by its type.
	/// </summary>
	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public abstract class ListItemEvent : Event
	{
		protected ListItemEvent()
		{
		}

		protected ListItemEvent(ListItemKey id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			Id = id;
		}

		[DataMember(IsRequired = true)]
		public ListItemKey Id { get; set; }

		public abstract ItemAuditOperation Operation { get; }

		[DataMember]
		public ListItemType ItemType { get; set; }

		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public string ListTitle { get; set; }

		[DataMember]
		public string ListTemplate { get; set; }

		[DataMember]
		public string ListUrl { get; set; }

		[DataMember]
		public string WebUrl { get; set; }

		/// <summary>
		/// Derived from Id; null while the key chain is incomplete, for example during
		/// deserialization.
		/// </summary>
		[XmlIgnore]
		public override SiteKey SiteKey
		{
			get
			{
				if (Id == null || Id.ListKey == null || Id.ListKey.WebSiteKey == null)
				{
					return null;
				}
				return Id.ListKey.WebSiteKey.SiteKey;
			}
		}
	}

	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ListItemAddedEvent : ListItemEvent
	{
		public ListItemAddedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemAddedEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemAdded; }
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

	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ListItemDeletedEvent : ListItemEvent
	{
		public ListItemDeletedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemDeletedEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemDeleted; }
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

	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ListItemUpdatedEvent : ListItemEvent
	{
		public ListItemUpdatedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemUpdatedEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemUpdated; }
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

	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ListItemFileConvertedEvent : ListItemEvent
	{
		public ListItemFileConvertedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemFileConvertedEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemFileConverted; }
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
