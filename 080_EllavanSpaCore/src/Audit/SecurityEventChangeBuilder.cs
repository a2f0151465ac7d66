/*
 * Turns each kind of security event into an audit change record by filling a caller-supplied
 * AuditChangeHelper through visitor overloads, one per event type. Each public Visit rejects null
 * arguments, sets the change type, object type and object path, then adds the shared properties
 * and object id through SharePointEventChangeHelper using the stored visibility masks. It finishes
 * with an event-specific detail, such as a member row, a permission list, an inheritance change or
 * a principal permission row. Numeric ids and template strings are formatted with the stored
 * format provider, so the rendered text follows its culture.
 */
using System;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Helpers;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Builds changes for security events rendering
    /// </summary>
    internal class SecurityEventChangeBuilder : IContextSecurityEventVisitor<AuditChangeHelper>
    {
        /// <summary>
        /// Used for every id-to-text conversion and every string.Format template in this class.
        /// </summary>
        private readonly IFormatProvider _formatProvider;

        /// <summary>
        /// Passed unchanged to SharePointEventChangeHelper whenever common or object-id properties
        /// are added.
        /// </summary>
        private readonly VisibilityMasks _visibilityMasks;

        public SecurityEventChangeBuilder(IFormatProvider formatProvider, VisibilityMasks visibilityMasks) 
        {
            _formatProvider = formatProvider;
            _visibilityMasks = visibilityMasks;
        }

        #region Group

        /// <summary>
        /// Group creation is recorded as Added; deletion below goes through the same helper with
        /// Removed.
        /// </summary>
        public void Visit(AuditChangeHelper source, GroupCreateEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            VisitAddGroupEvent(source, securityEvent, AuditChangeType.Added);
        }

        public void Visit(AuditChangeHelper source, GroupDeleteEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            VisitAddGroupEvent(source, securityEvent, AuditChangeType.Removed);
        }

        /// <summary>
        /// Shared by group create and delete, despite the name; only the change type differs
        /// between the two callers.
        /// </summary>
        private void VisitAddGroupEvent(AuditChangeHelper source, GroupSecurityEvent securityEvent, AuditChangeType type)
        {
            source.ChangeType = type;
            source.ObjectPath = GetObjectPath(securityEvent.Group);
            source.ObjectType = Resources.AuditObjectGroupTypeName;

            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);
        }

        /// <summary>
        /// Prefers the login name with its provider part removed; otherwise builds an id path, so a
        /// group with an empty login name and Id 7 yields "ID:7".
        /// </summary>
        private string GetObjectPath(SharePointGroup group)
        {
            if (!string.IsNullOrEmpty(group.LoginName))
            {
                return group.LoginName.RemoveProviderPartFromLoginName();
            }

            return "ID:" + group.Id.ToString(_formatProvider);
        }

        #endregion

        #region GroupMemberAddEvent

        /// <summary>
        /// The changed object is the group itself, so its path comes from the group, and the member
        /// goes to the added column.
        /// </summary>
        public void Visit(AuditChangeHelper source, GroupMemberAddEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            Visit(source, securityEvent, GetObjectPath(securityEvent.Group), true);
        }

        /// <summary>
        /// Site collection administrators have no group object here, so a fixed resource name
        /// stands in as the object path.
        /// </summary>
        public void Visit(AuditChangeHelper source, SiteAdministratorsMemberAddEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            Visit(source, securityEvent, Resources.EmailSiteCollectionAdministratorsGroupName, true);
        }

        #endregion

        #region GroupMemberDeleteEvent

        public void Visit(AuditChangeHelper source, GroupMemberDeleteEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            Visit(source, securityEvent, GetObjectPath(securityEvent.Group), false);
        }

        public void Visit(AuditChangeHelper source, SiteAdministratorsMemberDeleteEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            Visit(source, securityEvent, Resources.EmailSiteCollectionAdministratorsGroupName, false);
        }

        #endregion

        /// <summary>
        /// Membership changes are recorded as a Modified group rather than as Added or Removed,
        /// with the member shown as a user detail on one side only.
        /// </summary>
        private void Visit(
            AuditChangeHelper source,
            MemberSecurityEvent securityEvent,
            string objectPath,
            bool isAdded)
        {
            source.ChangeType = AuditChangeType.Modified;
            source.ObjectPath = objectPath;
            source.ObjectType = Resources.AuditObjectGroupTypeName;

            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);

            // Added members fill the new-value column of the users detail, removed members fill
            // the old-value column, and the other side stays null.
            if (isAdded)
            {
                AddMemberToAdded(source, securityEvent.Member);
            }
            else
            {
                AddMemberToDeleted(source, securityEvent.Member);
            }
        }

        #region Rolе

        /// <summary>
        /// Besides the shared role setup, creation records the role's full permission list as a
        /// plain property.
        /// </summary>
        public void Visit(AuditChangeHelper source, RoleCreateEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            VisitAddWebRoleEvent(source, securityEvent, AuditChangeType.Added);

            source.AddProperty(CommonItems.Permission.DisplayName, GetPermissions(securityEvent.Permissions));
        }

        public void Visit(AuditChangeHelper source, RoleDeleteEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            VisitAddWebRoleEvent(source, securityEvent, AuditChangeType.Removed);
        }

        /// <summary>
        /// Modification records the permission list as a detail whose previous value is null, so
        /// only the resulting set is shown.
        /// </summary>
        public void Visit(AuditChangeHelper source, RoleModifyEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            VisitAddWebRoleEvent(source, securityEvent, AuditChangeType.Modified);

            source.AddDetail(CommonItems.Permission.DisplayName, null, GetPermissions(securityEvent.Permissions));
        }

        /// <summary>
        /// Shared by role create, delete and modify; the path comes from the role overload of
        /// GetObjectPath.
        /// </summary>
        private void VisitAddWebRoleEvent(AuditChangeHelper source, RoleSecurityEvent securityEvent, AuditChangeType type)
        {
            source.ChangeType = type;
            source.ObjectType = Resources.AuditObjectRoleTypeName;
            source.ObjectPath = GetObjectPath(securityEvent.Role);

            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);
        }

        #endregion

        #region RoleBreakInheritanceEvent

        /// <summary>
        /// The path is the raw event URL, unlike the bind events that build it through
        /// AddSecurityEventUrlProperty; the detail moves from inherited to broken.
        /// </summary>
        public void Visit(AuditChangeHelper source, RoleBreakInheritanceEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            source.ChangeType = AuditChangeType.Modified;

            source.ObjectType = SharePointEventChangeHelper.GetObjectType(securityEvent.ItemType);

            source.ObjectPath = securityEvent.Url;

            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);

            source.AddDetail(CommonItems.PermissionInheritance.DisplayName, Resources.InheritFromParentEventValue, Resources.BreakInheritanceEventValue);
        }

        /// <summary>
        /// Reverse direction of the break event: the detail moves from broken to inherited from
        /// parent.
        /// </summary>
        public void Visit(AuditChangeHelper source, RoleBindInheritEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            source.ChangeType = AuditChangeType.Modified;

            source.ObjectType = SharePointEventChangeHelper.GetObjectType(securityEvent.ItemType);

            AddSecurityEventUrlProperty(source, securityEvent);
            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);

            source.AddDetail(CommonItems.PermissionInheritance.DisplayName, Resources.BreakInheritanceEventValue, Resources.InheritFromParentEventValue);
        }

        /// <summary>
        /// Same inheritance direction as RoleBreakInheritanceEvent, but the path and object URL are
        /// set through AddSecurityEventUrlProperty.
        /// </summary>
        public void Visit(AuditChangeHelper source, RoleBindBreakInheritEvent securityEvent)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (securityEvent == null)
            {
                throw new ArgumentNullException("securityEvent");
            }

            source.ChangeType = AuditChangeType.Modified;
            source.ObjectType = SharePointEventChangeHelper.GetObjectType(securityEvent.ItemType);
            AddSecurityEventUrlProperty(source, securityEvent);

            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);
            source.AddDetail(CommonItems.PermissionInheritance.DisplayName, Resources.InheritFromParentEventValue, Resources.BreakInheritanceEventValue);
        }

        /// <summary>
        /// Always copies the URL to ObjectUrl; for a list with a non-empty display name the path
        /// combines URL and display name through GetListItemObjectPath, otherwise the path is the
        /// URL itself.
        /// </summary>
        private static void AddSecurityEventUrlProperty(AuditChangeHelper source, ISharePointObjectInfo securityEvent)
        {
            source.ObjectUrl = securityEvent.Url;

            if (securityEvent.ItemType == AuditEventItemType.List && !string.IsNullOrEmpty(securityEvent.DisplayName))
            {
                source.ObjectPath = AuditChangeHelper.GetListItemObjectPath(securityEvent.Url, securityEvent.DisplayName);
            }
            else
            {
                source.ObjectPath = securityEvent.Url;
            }
        }

        #endregion

        #region Role bind event

        /// <summary>
        /// Records a permission grant or removal for one principal on an object, as a single row
        /// built by AddPrincipalPermission.
        /// </summary>
        public void Visit(AuditChangeHelper source, RoleBindUpdateEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            source.ChangeType = AuditChangeType.Modified;
            source.ObjectType = SharePointEventChangeHelper.GetObjectType(securityEvent.ItemType);
            AddSecurityEventUrlProperty(source, securityEvent);
            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);
            AddPrincipalPermission(source, securityEvent);
        }

        /// <summary>
        /// Removal of a user from the site collection: the path is the site URL and the user
        /// appears only in the old-value column of the users detail.
        /// </summary>
        public void Visit(AuditChangeHelper source, SCRemoveUserEvent securityEvent)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (securityEvent == null) throw new ArgumentNullException("securityEvent");

            source.ChangeType = AuditChangeType.Modified;

            source.ObjectType = SharePointEventChangeHelper.GetObjectType(securityEvent.ItemType);

            source.ObjectPath = securityEvent.SiteUrl;

            AddCommonProperties(source, securityEvent);
            AddObjectIdProperty(source, securityEvent);
            source.AddMultipleDetail(
                CommonItems.Users.DisplayName,
                GetUserPermission(securityEvent.Member),
                null);
        }

        /// <summary>
        /// Builds one row from the user permission template with three arguments: an anonymous
        /// marker, the principal name and the role text. For example, an empty login name with Id
        /// 12 gives the anonymous label, "12" and the role text.
        /// </summary>
        private void AddPrincipalPermission(AuditChangeHelper source, RoleBindUpdateEvent securityEvent)
        {
            // If principal has no login name and native id
            // we should show something in from/to change field
            // because without that change description will
            // look as "principal was added" what is false.
            var principalLoginName =
                !string.IsNullOrEmpty(securityEvent.Principal.LoginName)
                    ? securityEvent.Principal.LoginName.RemoveProviderPartFromLoginName()
                    : securityEvent.Principal.LoginName;
            // Computed before the id fallback below, so the anonymous marker is set only when the
            // original login name was empty.
            var anonymousLoginName = string.IsNullOrEmpty(principalLoginName) ? Resources.AnonymousLoginName : string.Empty;

            // Falls back to the numeric id so the row never has an empty principal name.
            if (string.IsNullOrEmpty(principalLoginName))
            {
                principalLoginName = securityEvent.Principal.Id.ToString(_formatProvider);
            }

            string role = GetRoleName(securityEvent.Role);

            string deletedRow = null;
            string addedRow = null;
            // A removed binding fills the old-value column and a kept or added one fills the
            // new-value column; the other stays null.
            if (securityEvent.IsRemoved)
            {
                deletedRow = string.Format(_formatProvider, Resources.UserPermissionTemplate, anonymousLoginName, principalLoginName, role);
            }
            else
            {
                addedRow = string.Format(_formatProvider, Resources.UserPermissionTemplate, anonymousLoginName, principalLoginName, role);
            }

            source.AddMultipleDetail(CommonItems.Permission.DisplayName, deletedRow, addedRow);
        }

        /// <summary>
        /// Returns empty text for a null role, or for the not-found id with no name; otherwise a
        /// named role gets an empty label, and an unnamed role with Id 5 gets the role title label
        /// with "5".
        /// </summary>
        private string GetRoleName(SharePointRole source)
        {
            if (source == null
                || ((source.Id == SharePointUtils.NotFoundRoleId) && string.IsNullOrEmpty(source.Name)))
            {
                return string.Empty;
            }

            var roleName = !string.IsNullOrEmpty(source.Name) ? source.Name : source.Id.ToString(_formatProvider);
            var roleLabel = !string.IsNullOrEmpty(source.Name) ? string.Empty : Resources.RoleTitle;

            return string.Format(_formatProvider, Resources.RolePermissionsTemplate, roleLabel, roleName);
        }

        #endregion

        #region Common

        /// <summary>
        /// Thin wrapper that supplies the stored visibility masks to the shared helper.
        /// </summary>
        private void AddCommonProperties(AuditChangeHelper source, SharePointAuditEvent securityEvent)
        {
            SharePointEventChangeHelper.AddCommonProperties(_visibilityMasks, source, securityEvent);
        }

        /// <summary>
        /// The object id comes from the event's own GetId rather than from any visited object.
        /// </summary>
        private void AddObjectIdProperty(AuditChangeHelper source, SharePointAuditEvent securityEvent)
        {
            // add ObjectID
            SharePointEventChangeHelper.AddObjectIdProperty(_visibilityMasks, source, securityEvent.GetId());
        }

        /// <summary>
        /// Mirrors the group overload: the role name, also passed through
        /// RemoveProviderPartFromLoginName, or "ID:" plus the id when the name is empty.
        /// </summary>
        private string GetObjectPath(SharePointRole source)
        {
            if (!string.IsNullOrEmpty(source.Name))
            {
                return source.Name.RemoveProviderPartFromLoginName();
            }

            return "ID:" + source.Id.ToString(_formatProvider);
        }

        /// <summary>
        /// Add and delete differ only in which column of the users detail receives the member text.
        /// </summary>
        private void AddMemberToAdded(AuditChangeHelper source, SharePointUser member)
        {
            source.AddMultipleDetail(Resources.EmailUsersLabel, null, GetUserPermission(member));
        }

        private void AddMemberToDeleted(AuditChangeHelper source, SharePointUser member)
        {
            source.AddMultipleDetail(Resources.EmailUsersLabel, GetUserPermission(member), null);
        }

        /// <summary>
        /// Login name without its provider part, or the bare id; unlike GetObjectPath, no "ID:"
        /// prefix is added.
        /// </summary>
        private string GetUserPermission(SharePointUser source)
        {
            if (!string.IsNullOrEmpty(source.LoginName))
            {
                return source.LoginName.RemoveProviderPartFromLoginName();
            }

            return source.Id.ToString(_formatProvider);
        }

        /// <summary>
        /// Maps each permission to its friendly name in input order and joins them with the
        /// resource delimiter; an empty sequence yields an empty string.
        /// </summary>
        private static string GetPermissions(System.Collections.Generic.IEnumerable<RolePermissions> source)
        {
            System.Collections.Generic.LinkedList<string> list = new System.Collections.Generic.LinkedList<string>();
            foreach (RolePermissions permission in source)
            {
                list.AddLast(RolePermissionNameResolver.GetFriendlyName(permission));
            }

            return string.Join(Resources.PermissionsListItemDelimeter, list.ToArray());
        }

        #endregion
    }
}
