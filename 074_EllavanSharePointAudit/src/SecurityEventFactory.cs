/*
 * Turns SharePoint security audit entries into typed security events. Create switches on the
 * entry's event type and passes the entry to one builder per type. Each builder parses the entry's
 * XML event data into a matching data class through CreateEventData. It then asks AuditLogHelper
 * for the base event and for users, groups, roles and entries, and fills in the event's fields.
 * Group member add and delete are first tried as site-administrator changes, and are read as
 * ordinary group membership when the data lacks the site-admin marker. Every call shares the
 * serializer cache in sDict, so one serializer is built per data class.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using Microsoft.SharePoint;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Helpers;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
    internal class SecurityEventFactory : IContextCreationPolicy<SecurityEvent, SPAuditEntry>
    {
        /// <summary>
        /// Wraps raw event data in a root element named after the target type. For
        /// SecGroupDeleteData and "&lt;groupid&gt;5&lt;/groupid&gt;" it gives
        /// "&lt;SecGroupDeleteData&gt;&lt;groupid&gt;5&lt;/groupid&gt;&lt;/SecGroupDeleteData&gt;",
        /// which is the root name XmlSerializer expects for a class with no XmlRoot attribute.
        /// </summary>
        private const string
            template = "<{0}>{1}</{0}>";

        private readonly AuditLogHelper auditLogHelper;
        /// <summary>
        /// Holds one XmlSerializer per data class, created on first use by CreateEventData and
        /// reused afterwards, because building a serializer for a type is costly.
        /// </summary>
        private readonly Dictionary<Type, XmlSerializer> sDict = new Dictionary<Type, XmlSerializer>();

        public SecurityEventFactory(AuditLogHelper auditLogHelper)
        {
            this.auditLogHelper = auditLogHelper;
        }


        #region IContextCreationPolicy<SecurityEvent,SPAuditEntry> Members

        /// <summary>
        /// Chooses the builder by the entry's event type. Any type other than the ten security
        /// events listed throws ArgumentException, and the role binding update path can return
        /// null.
        /// </summary>
        public SecurityEvent Create(SPAuditEntry spEntry)
        {
            switch (spEntry.Event)
            {
                case SPAuditEventType.SecGroupCreate:
                    return GetGroupCreateEvent(spEntry);

                case SPAuditEventType.SecGroupDelete:
                    return GetGroupDeleteEvent(spEntry);

                case SPAuditEventType.SecGroupMemberAdd:
                    return GetGroupMemberAddEvent(spEntry);

                case SPAuditEventType.SecGroupMemberDel:
                    return GetGroupMemberDeleteEvent(spEntry);

                case SPAuditEventType.SecRoleDefCreate:
                    return GetRoleCreateEvent(spEntry);

                case SPAuditEventType.SecRoleDefDelete:
                    return GetRoleDeleteEvent(spEntry);

                case SPAuditEventType.SecRoleDefModify:
                    return GetRoleModifyEvent(spEntry);

                case SPAuditEventType.SecRoleBindUpdate:
                    return GetRoleBindUpdateEvent(spEntry);

                case SPAuditEventType.SecRoleBindBreakInherit:
                    return GetRoleBindBreakInheritEvent(spEntry);

                case SPAuditEventType.SecRoleBindInherit:
                    return GetRoleBindInheritEvent(spEntry);

                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown audit entry type: {0}.", spEntry.Event));
            }
        }

        #endregion


        #region Service Methods

        private GroupCreateEvent GetGroupCreateEvent(SPAuditEntry spEntry)
        {
            var spData = CreateEventData<SecGroupCreateData>(spEntry.EventData);
            var eventData = auditLogHelper.CreateAuditEvent<GroupCreateEvent>(spEntry);
            // The group's title from the event data becomes its LoginName.
            eventData.Group = new SharePointGroup(spData.GroupId) { LoginName = spData.Title };
            return eventData;
        }

        private GroupDeleteEvent GetGroupDeleteEvent(SPAuditEntry spEntry)
        {
            var spData = CreateEventData<SecGroupDeleteData>(spEntry.EventData);
            var eventData = auditLogHelper.CreateAuditEvent<GroupDeleteEvent>(spEntry);
            // Delete data carries only the group id, so no name is set.
            eventData.Group = new SharePointGroup(spData.GroupId);

            return eventData;
        }

        private MemberSecurityEvent GetGroupMemberAddEvent(SPAuditEntry spEntry)
        {
            // A non-null result means the data matched the site-administrator pattern, and it is
            // returned as is. Otherwise the data is read as a regular group membership change.
            MemberSecurityEvent e = GetSiteAdministratorsEvent<SiteAdministratorsMemberAddEvent>(spEntry);
            if (e == null)
            {
                var spData = CreateEventData<SecGroupMemberAddData>(spEntry.EventData);
                e = UpdateGroupMemberEventProperties(auditLogHelper.CreateAuditEvent<GroupMemberAddEvent>(spEntry),
                                                     spData.UserId,
                                                     spData.GroupId,
                                                     (ev, member) => { ev.Member = member; },
                                                     (ev, group) => { ev.Group = group; });
            }

            return e;
        }

        private MemberSecurityEvent GetGroupMemberDeleteEvent(SPAuditEntry spEntry)
        {
            MemberSecurityEvent e = GetSiteAdministratorsEvent<SiteAdministratorsMemberDeleteEvent>(spEntry);
            if (e == null)
            {
                var spData = CreateEventData<SecGroupMemberDeleteData>(spEntry.EventData);
                e = UpdateGroupMemberEventProperties(auditLogHelper.CreateAuditEvent<GroupMemberDeleteEvent>(spEntry),
                                                     spData.UserId,
                                                     spData.GroupId,
                                                     (ev, member) => { ev.Member = member; },
                                                     (ev, group) => { ev.Group = group; });
            }

            return e;
        }

        private SecurityEvent GetRoleBindUpdateEvent(SPAuditEntry spEntry)
        {
            var spData = CreateEventData<SecRoleBindUpdateData>(spEntry.EventData);

            // The looked-up entry's item type sets the audit event's item type and decides whether
            // list details are available.
            var entry = auditLogHelper.GetEntry(spEntry.ItemId, spEntry.DocLocation);
            
            // A lower-case principalid marks a role assignment change. XML element names are
            // case-sensitive, so Principalid and PrincipalId are filled from different elements.
            if (!string.IsNullOrEmpty(spData.Principalid))
            {
                var m = auditLogHelper.CreateAuditEvent<RoleBindUpdateEvent>(spEntry, entry.ItemType);

                m.Principal = auditLogHelper.GetSharePointPrincipal(spData.Principalid);
                m.Role = new SharePointRole(spData.RoleId);
                // Any operation other than "ensure removed", in any letter case, is recorded as an
                // addition.
                m.IsRemoved = spData.Operation.Equals("ensure removed", StringComparison.OrdinalIgnoreCase);
                var list = TryGetListItem(entry);
                // Only list items supply a root folder URL and a display name. Other entries fall
                // back to the helper's default URL and no display name.
                m.Url = list != null ? list.ListRootFolderUrl : auditLogHelper.GetDefaultUrl(spEntry);
                m.DisplayName = list != null ? list.DisplayName : null;

                // The role name and permissions are looked up only for a real role id, and the
                // long id is narrowed to int for the lookup.
                if (spData.RoleId != SharePointUtils.NotFoundRoleId)
                {
                    var role = auditLogHelper.GetRole((int) spData.RoleId);
                    m.Role.Name = role.Name;
                    m.Permissions.Assign(AuditLogHelper.GetRolePermissions(role.Permissions));
                }

                return m;
            }

            // Reached only when principalid is empty. This operation text is compared
            // case-sensitively, and the removal is recorded against the web whatever the entry's
            // own item type.
            if (!string.IsNullOrEmpty(spData.PrincipalId) && spData.Operation.Equals("user removed from site"))
            {
                var removeUser = auditLogHelper.CreateAuditEvent<SCRemoveUserEvent>(spEntry, entry.ItemType);
                removeUser.ItemId = spEntry.ItemId;
                removeUser.ItemType = AuditEventItemType.Web;
                removeUser.Member = auditLogHelper.GetSharePointUser(spData.PrincipalId);
                return removeUser;
            }

            // Data with neither principal element, or with principalId but a different operation,
            // yields no event.
            return null;
        }

        private RoleBindBreakInheritEvent GetRoleBindBreakInheritEvent(SPAuditEntry spEntry)
        {
            var spData = CreateEventData<SecRoleBindBreakInherit>(spEntry.EventData);

            var entry = auditLogHelper.GetEntry(spEntry.ItemId, spEntry.DocLocation);

            var m = auditLogHelper.CreateAuditEvent<RoleBindBreakInheritEvent>(spEntry, entry.ItemType);
            // InheritUrl comes from the event data's url, while Url describes the audited entry
            // itself.
            m.InheritUrl = spData.Url;
            var list = TryGetListItem(entry);
            m.Url = list != null ? list.ListRootFolderUrl : auditLogHelper.GetDefaultUrl(spEntry);
            m.DisplayName = list != null ? list.DisplayName : null;

            return m;
        }

        private RoleBindInheritEvent GetRoleBindInheritEvent(SPAuditEntry spEntry)
        {
            var spData = CreateEventData<SecRoleBindInherit>(spEntry.EventData);

            var entry = auditLogHelper.GetEntry(spEntry.ItemId, spEntry.DocLocation);
            
            var m = auditLogHelper.CreateAuditEvent<RoleBindInheritEvent>(spEntry, entry.ItemType);
            // Built the same way as the break-inherit event, and differs only in event type and
            // data class.
            m.InheritUrl = spData.Url;
            var list = TryGetListItem(entry);
            m.Url = list != null ? list.ListRootFolderUrl : auditLogHelper.GetDefaultUrl(spEntry);
            m.DisplayName = list != null ? list.DisplayName : null;

            return m;
        }

        private RoleDeleteEvent GetRoleDeleteEvent(SPAuditEntry spEntry)
        {
            var spData = CreateEventData<SecRoleDefDeleteData>(spEntry.EventData);

            var eventData = auditLogHelper.CreateAuditEvent<RoleDeleteEvent>(spEntry);
            // Only the id is known after deletion, so the role gets no name or permissions.
            eventData.Role = new SharePointRole(spData.Id);

            return eventData;
        }

        private RoleCreateEvent GetRoleCreateEvent(SPAuditEntry spEntry)
        {
            return GetRoleEvent<SecRoleDefCreateData, RoleCreateEvent>(spEntry);
        }

        private RoleModifyEvent GetRoleModifyEvent(SPAuditEntry spEntry)
        {
            return GetRoleEvent<SecRoleDefModifyData, RoleModifyEvent>(spEntry);
        }

        /// <summary>
        /// Shared by role create and modify. Both data classes derive from SecRoleDefData, so id,
        /// name and permission state are read the same way. Permissions come from the data's own
        /// state rather than a role lookup, and are skipped for the not-found id.
        /// </summary>
        private TDest GetRoleEvent<TSource, TDest>(SPAuditEntry spEntry)
            where TSource : SecRoleDefData
            where TDest : RolePermissionEvent, new()
        {
            var spData = CreateEventData<TSource>(spEntry.EventData);

            var eventData = auditLogHelper.CreateAuditEvent<TDest>(spEntry);
            eventData.Role = new SharePointRole(spData.Id) { Name = spData.Name };
            if (spData.Id != SharePointUtils.NotFoundRoleId)
            {
                eventData.Permissions.Assign(AuditLogHelper.GetRolePermissions(spData.PermissionsState));
            }

            return eventData;
        }

        #endregion


        #region Utility Methods

        /// <summary>
        /// The setters let the same lookup code fill both add and delete events. The user is
        /// resolved before the group, and the same instance passed in is returned.
        /// </summary>
        private T UpdateGroupMemberEventProperties<T>(
            T source,
            string userId,
            string groupId,
            Action<T, SharePointUser> memberSetter,
            Action<T, SharePointGroup> groupSetter)
        {
            memberSetter(source, auditLogHelper.GetSharePointUser(userId));
            groupSetter(source, auditLogHelper.GetSharePointGroup(groupId));

            return source;
        }


        /// <summary>
        /// Returns null when the data lacks the site-admin marker. Singleline lets the user text
        /// span line breaks, and the greedy capture runs to the last closing user tag. The caller's
        /// choice of T decides whether this records an add or a delete.
        /// </summary>
        private T GetSiteAdministratorsEvent<T> (SPAuditEntry spEntry) where T: MemberSecurityEvent, new()
        {
            // check event is about site administrator - <siteadmin /><user>domain\user</user> 
            const string reg = "<siteadmin /><user>(.+)</user>";
            var siteAdmAddRegex = new Regex(reg, 
                  RegexOptions.Singleline
                | RegexOptions.IgnoreCase 
                | RegexOptions.CultureInvariant);

            var match = siteAdmAddRegex.Match(spEntry.EventData);

            if (match.Success)
            {
                var e = auditLogHelper.CreateAuditEvent<T>(spEntry);
                if (match.Groups.Count > 1)
                {
                    var user = match.Groups[1].Value;
                    e.Member = auditLogHelper.GetSharePointUser(user);
                }
                return e;
            }
            return null;
        }

        private static ListItemEntryItem TryGetListItem(EntryItem item)
        {
            // The as cast also yields null if an entry typed ListItem is not a ListItemEntryItem.
            return item.ItemType == AuditEventItemType.ListItem ? item as ListItemEntryItem : null;
        }

        private T CreateEventData<T>(string data)
            where T : class
        {
            // SharePoint server can generate non-well-formed XML.
            // The '&' character is not escaped when it is used
            // in a literal.
            string escapedData = EscapeAmpersandFromXmlValue(string.Format( 
                CultureInfo.InvariantCulture, template, typeof(T).Name, data));
            // Every '&' is escaped, including ones already written as entities. For example,
            // "&amp;" becomes "&amp;amp;" and comes back as the literal text "&amp;".
            Type type = typeof(T);

            // ContainsKey followed by Add fills the cache once per type, and later calls reuse the
            // stored serializer.
            if (!sDict.ContainsKey(type))
                sDict.Add(type, new XmlSerializer(type));

            var deserializer = sDict[type];
            // The as cast gives null rather than throwing if the result has another type.
            // Malformed XML makes Deserialize throw InvalidOperationException.
            using (TextReader reader = new StringReader(escapedData))
                return deserializer.Deserialize(reader) as T;
        }

        private static string EscapeAmpersandFromXmlValue(string value)
        {
            // Replaces every ampersand, so a literal "a & b" becomes "a &amp; b" and deserializes
            // back to "a & b".
            return value.Replace("&", "&amp;");
        }

        private static readonly Common.Logging.ILog logger
            = SharePointLogManager.GetCurrentClassLogger();

        #endregion
    }
}
