/*
 * Defines the list item audit events for a file move, a check-in, an undone check-out, a
 * check-out, and an attachment being added or deleted, each a data contract derived from
 * ListItemEvent. Each class fixes its Operation to one ItemAuditOperation value, so the kind of
 * event comes from the class chosen and not from stored data. Consumers process these events
 * through AcceptVisitor, which hands the caller's context and the concrete event to an
 * IContextEventVisitor. The only extra state is the before and after URLs of a move and the name
 * of an attachment.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract(Namespace = "http://schemas.example/SharePoint/schemas")]
	public class ListItemFileMovedEvent : ListItemEvent
	{
		/// <summary>
		/// The key is passed to ListItemEvent unchanged; the parameterless constructor below leaves
		/// it to whatever the base sets.
		/// </summary>
		public ListItemFileMovedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemFileMovedEvent()
			: base()
		{
		}

		[DataMember(IsRequired = true)]
		public override ItemAuditOperation Operation
		{
			// Fixed for each class: an instance of this type can never report any operation other
			// than ItemFileMoved.
			get { return ItemAuditOperation.ItemFileMoved; }
		}

		/// <summary>
		/// Location of the file before the move; AfterUrl holds its location after the move.
		/// </summary>
		[DataMember(IsRequired = true)]
		public string BeforeUrl { get; set; }

		[DataMember(IsRequired = true)]
		public string AfterUrl { get; set; }

		/// <summary>
		/// Because this is the concrete type, the call to Visit binds at compile time to the
		/// overload for ListItemFileMovedEvent, which lets one visitor tell the event kinds apart
		/// without casts. A null visitor throws before anything else runs, and the context passes
		/// through untouched.
		/// </summary>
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
	public class ListItemCheckedInEvent : ListItemEvent
	{
		public ListItemCheckedInEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemCheckedInEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemCheckedIn; }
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
	public class ListItemUncheckedOutEvent : ListItemEvent
	{
		public ListItemUncheckedOutEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemUncheckedOutEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemUncheckedOut; }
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
	public class ListItemCheckedOutEvent : ListItemEvent
	{
		public ListItemCheckedOutEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemCheckedOutEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemCheckedOut; }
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
	public class ListItemAttachmentAddedEvent : ListItemEvent
	{
		public ListItemAttachmentAddedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemAttachmentAddedEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemAttachmentAdded; }
		}

		/// <summary>
		/// Name of the attachment that was added; the deleted event carries the same member for the
		/// attachment that was removed.
		/// </summary>
		[DataMember(IsRequired = true)]
		public string AttachmentName { get; set; }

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
	public class ListItemAttachmentDeletedEvent : ListItemEvent
	{
		public ListItemAttachmentDeletedEvent(ListItemKey id)
			: base(id)
		{
		}

		public ListItemAttachmentDeletedEvent()
			: base()
		{
		}

		public override ItemAuditOperation Operation
		{
			get { return ItemAuditOperation.ItemAttachmentDeleted; }
		}

		[DataMember(IsRequired = true)]
		public string AttachmentName { get; set; }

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
