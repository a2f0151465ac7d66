using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	/// <summary>
	/// Every concrete security event must be listed here, or the serializer rejects it when it
	/// arrives as a SecurityEvent.
	/// </summary>
	[DataContract]
	[KnownType(typeof(GroupCreateEvent))]
	[KnownType(typeof(GroupDeleteEvent))]
	[KnownType(typeof(GroupMemberDeleteEvent))]
	[KnownType(typeof(GroupMemberAddEvent))]
	[KnownType(typeof(SiteAdministratorsMemberAddEvent))]
	[KnownType(typeof(SiteAdministratorsMemberDeleteEvent))]
	[KnownType(typeof(RoleCreateEvent))]
	[KnownType(typeof(RoleDeleteEvent))]
	[KnownType(typeof(RoleModifyEvent))]
	[KnownType(typeof(RoleBreakInheritanceEvent))]
	[KnownType(typeof(RoleBindInheritEvent))]
	[KnownType(typeof(RoleBindBreakInheritEvent))]
	[KnownType(typeof(RoleBindUpdateEvent))]
	[KnownType(typeof(SCRemoveUserEvent))]
	public abstract class SecurityEvent : SharePointAuditEvent
	{
		/// <summary>
		/// Double dispatch: each subclass calls the Visit overload for its own type, so a handler
		/// needs no type checks.
		/// </summary>
		public abstract void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor);
	}

	/// <summary>
	/// Contains security events.
	/// </summary>
	[DataContract]
	public class SecurityEventCollection : EventCollection<SecurityEvent, CustomSharePointEvent>
	{ }

	/// <summary>
	/// Search parameters for <see cref="SecurityEventCollection"/>.
	/// </summary>
	[DataContract]
	public class SecurityEventFilter : AuditEventFilter
	{
		/// <summary>
		/// Starts with no event types; an empty set is left out of the output.
		/// </summary>
		public SecurityEventFilter(SiteKey key) : base(key)
		{
			this.ResetEventTypes();
		}

		/// <summary>
		/// Gets the event type.
		/// </summary>
		[DataMember(IsRequired=false, EmitDefaultValue=true)]
		public HashSet<SecurityEventType> EventTypes
		{
			get { return this.eventTypes; }
		}

		public bool ShouldSerializeEventTypes()
		{
			return this.EventTypes.Count > 0;
		}

		public void ResetEventTypes()
		{
			this.eventTypes = new HashSet<SecurityEventType>();
		}

		/// <summary>
		/// The constructor does not run on deserialization, so this hook keeps EventTypes non-null.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			if (this.eventTypes == null)
			{
				this.ResetEventTypes();
			}
		}

		private HashSet<SecurityEventType> eventTypes;
	}

	/// <summary>
	/// Describes the security event that changes anything with groups.
	/// </summary>
	[DataContract]
	public abstract class GroupSecurityEvent : SecurityEvent
	{
		/// <summary>
		/// Gets or sets a group object.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointGroup Group
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Describes the create group event.
	/// </summary>
	[DataContract]
	public class GroupCreateEvent : GroupSecurityEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			// A null visitor fails at once with a named argument instead of a
			// NullReferenceException.
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			// this has the static type GroupCreateEvent, so the matching Visit overload is chosen
			// at compile time.
			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the delete group event.
	/// </summary>
	[DataContract]
	public class GroupDeleteEvent : GroupSecurityEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the security event that changes anything with members.
	/// </summary>
	[DataContract]
	public abstract class MemberSecurityEvent : SecurityEvent
	{
		/// <summary>
		/// Gets or sets a user object.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointUser Member
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Describes the delete group member event.
	/// </summary>
	[DataContract]
	public class GroupMemberDeleteEvent : MemberSecurityEvent
	{
		/// <summary>
		/// The group, from which member have been deleted.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointGroup Group { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the delete site administrator event.
	/// </summary>
	[DataContract]
	public class SiteAdministratorsMemberDeleteEvent : MemberSecurityEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the add site administrator event.
	/// </summary>
	[DataContract]
	public class SiteAdministratorsMemberAddEvent : MemberSecurityEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the create group member event.
	/// </summary>
	[DataContract]
	public class GroupMemberAddEvent : MemberSecurityEvent
	{
		/// <summary>
		/// The group, where member have been added.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointGroup Group { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the delete group member (user info list event)
	/// </summary>
	[DataContract]
	public class SCRemoveUserEvent : MemberSecurityEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes security events that changes anything with permissions at role level.
	/// </summary>
	[DataContract]
	public abstract class RoleSecurityEvent : SecurityEvent
	{
		/// <summary>
		/// Gets or sets a role object.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointRole Role
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Describes security events that changes anything with permissions.
	/// </summary>
	[DataContract]
	public abstract class RolePermissionEvent : RoleSecurityEvent
	{
		/// <summary>
		/// Gets or sets the permissions of the modified role.
		/// </summary>
		[DataMember(IsRequired = true)]
		public HashSet<RolePermissions> Permissions
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of <c>RolePermissionEvent</c> with empty permissions set.
		/// </summary>
		protected RolePermissionEvent()
		{
			this.ResetPermissions();
		}

		private void ResetPermissions()
		{
			this.Permissions = new HashSet<RolePermissions>();
		}

		/// <summary>
		/// Runs after the members are read, so a missing or null Permissions value becomes an empty
		/// set.
		/// </summary>
		[OnDeserialized]
		// ReSharper disable once UnusedMember.Local
		private void OnDeserialized(StreamingContext ctx)
		{
			if (this.Permissions == null)
				this.ResetPermissions();
		}
	}

	/// <summary>
	/// Describes the create role event.
	/// </summary>
	[DataContract]
	public class RoleCreateEvent : RolePermissionEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the delete role event.
	/// </summary>
	[DataContract]
	public class RoleDeleteEvent : RoleSecurityEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the modify role event.
	/// </summary>
	[DataContract]
	public class RoleModifyEvent : RolePermissionEvent
	{
		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Stores only a URL for the object whose inheritance was broken.
	/// </summary>
	[DataContract]
	public class RoleBreakInheritanceEvent : SecurityEvent
	{
		/// <summary>
		/// Gets or sets url part of this ISharePointObject.
		/// </summary>
		[DataMember(IsRequired = true)]
		public String Url
		{
			get;
			set;
		}

		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the bind role event.
	/// </summary>
	[DataContract, SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class RoleBindInheritEvent : SecurityEvent, ISharePointObjectInfo
	{
		[DataMember(IsRequired = true)]
		public string InheritUrl
		{
			get;
			set;
		}

		/// <summary>
		/// A Guid that names the scope for the inheritance change.
		/// </summary>
		[DataMember(IsRequired = true)]
		public Guid Scope
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets url part of this ISharePointObject.
		/// </summary>
		[DataMember(IsRequired = true)]
		public String Url
		{
			get;
			set;
		}

		[DataMember]
		public string DisplayName { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the bind/break inheritance role event.
	/// </summary>
	[DataContract, SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class RoleBindBreakInheritEvent : SecurityEvent, ISharePointObjectInfo
	{
		[DataMember(IsRequired = true)]
		public string InheritUrl
		{
			get;
			set;
		}

		[DataMember(IsRequired = true)]
		public Guid Scope
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets url part of this ISharePointObject.
		/// </summary>
		[DataMember(IsRequired = true)]
		public String Url
		{
			get;
			set;
		}

		[DataMember]
		public string DisplayName { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}

	/// <summary>
	/// Describes the bind role event.
	/// </summary>
	[DataContract, SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class RoleBindUpdateEvent : RolePermissionEvent, ISharePointObjectInfo
	{
		/// <summary>
		/// Gets or sets a principal, which role has changed.
		/// </summary>
		[DataMember(IsRequired = true)]
		public SharePointPrincipal Principal
		{
			get;
			set;
		}

		[DataMember(IsRequired = true)]
		public Guid Scope
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the role binding has been removed.
		/// </summary>
		[DataMember(IsRequired = true)]
		public Boolean IsRemoved
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets url part of this ISharePointObject.
		/// </summary>
		[DataMember(IsRequired = true)]
		public String Url
		{
			get;
			set;
		}

		[DataMember]
		public string DisplayName { get; set; }

		public override void AcceptVisitor<TContext>(TContext context, IContextSecurityEventVisitor<TContext> visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");

			visitor.Visit(context, this);
		}
	}
}
