using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// A view of a SharePoint object read from the audit log. Sites, webs and other objects come
	/// as this type; lists and list items as the subclasses below, which must be listed here.
	/// </summary>
	[DataContract]
	[KnownType(typeof(ListViewEvent))]
	[KnownType(typeof(ListItemViewEvent))]
	public class ViewEvent : SharePointAuditEvent
	{
		[DataMember]
		public string Url { get; set; }

		/// <summary>
		/// Double dispatch: each subclass calls the Visit overload for its own type.
		/// </summary>
		public virtual void AcceptVisitor<TContext>(TContext context, IContextViewEventVisitor<TContext> visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(context, this);
		}
	}

	[DataContract]
	public class ListViewEvent : ViewEvent
	{
		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public string Template { get; set; }

		[DataMember]
		public string RootFolderUrl { get; set; }

		/// <summary>
		/// The id of the list's web site only; the site part of its key is not kept.
		/// </summary>
		[DataMember]
		public Guid WebSite { get; set; }

		[DataMember]
		public string WebSiteUrl { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextViewEventVisitor<TContext> visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(context, this);
		}
	}

	[DataContract]
	public class ListItemViewEvent : ViewEvent
	{
		[DataMember]
		public string DisplayName { get; set; }

		[DataMember]
		public Guid WebSite { get; set; }

		[DataMember]
		public string WebSiteUrl { get; set; }

		[DataMember]
		public Guid List { get; set; }

		[DataMember]
		public string ListTitle { get; set; }

		[DataMember]
		public string ListTemplate { get; set; }

		[DataMember]
		public string ListRootFolderUrl { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextViewEventVisitor<TContext> visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(context, this);
		}
	}
}
