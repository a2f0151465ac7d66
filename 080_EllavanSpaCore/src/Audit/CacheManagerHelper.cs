/*
 * Keeps a persistent cache of SharePoint groups and roles in step with security events, and fills
 * gaps in events from that cache. CacheManagerHelper hands each event to the event's
 * AcceptVisitor, together with the cache manager and a nested visitor whose single flag picks the
 * mode. GetSecurityEvent uses read mode: cached names are copied into the event's group, role or
 * principal when the event lacks them. SetSecurityEvent uses save mode: the event adds, corrects
 * or removes cache entries and persists the collection. Each visit reads the groups or roles
 * collection under the visitor's site key and runs one of two shared generic routines that lock
 * the collection around lookup and change.
 */
using System;
using System.Globalization;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Helpers;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    internal class CacheManagerHelper
    {
        private readonly ICacheDataManager _cacheManager;
        /// <summary>
        /// Handed to every visitor. UpdateObject passes it to TrySave when an existing entry is
        /// corrected; additions and removals call Save without it.
        /// </summary>
        private readonly IDataSetWriter<LogEventInfo> _protocolWriter;

        /// <summary>
        /// Only the cache manager is checked for null. The protocol writer is stored as given and
        /// used only in the TrySave path.
        /// </summary>
        public CacheManagerHelper(ICacheDataManager cacheManager, IDataSetWriter<LogEventInfo> protocolWriter)
        {
            if (cacheManager == null)
            {
                throw new ArgumentNullException("cacheManager");
            }

            _cacheManager = cacheManager;
            _protocolWriter = protocolWriter;
        }

        #region Public methods

        /// <summary>
        /// Read mode with saving off: the visitor fills an empty group login name or role name on
        /// the event from the matching cached entry. It writes nothing to the cache. The same,
        /// possibly changed, instance is returned.
        /// </summary>
        public SecurityEvent GetSecurityEvent(SiteKey scopeId, SecurityEvent securityEvent)
        {
            var eraseSecurityEventVisistor = new EraseSecurityEventVisistor(scopeId, false, _protocolWriter);
            securityEvent.AcceptVisitor(_cacheManager, eraseSecurityEventVisistor);
            return securityEvent;
        }

        /// <summary>
        /// Save mode: groups and roles missing from the cache are added, cached names that differ
        /// from the event are corrected, and entries named by delete events are removed. The
        /// collection is saved after each change.
        /// </summary>
        public void SetSecurityEvent(SiteKey scopeId, SecurityEvent securityEvent)
        {
            var eraseSecurityEventVisitor = new EraseSecurityEventVisistor(scopeId, true, _protocolWriter);
            securityEvent.AcceptVisitor(_cacheManager, eraseSecurityEventVisitor);
        }

        /// <summary>
        /// Calls SetSecurityEvent directly; nothing here catches its exceptions.
        /// </summary>
        public void TrySetSecurityEvent(SiteKey scopeId, SecurityEvent securityEvent)
        {
            SetSecurityEvent(scopeId, securityEvent);
        }

        /// <summary>
        /// _saveSecurityEvent selects the mode for every Visit, and _scopeKey is the site key under
        /// which all lookups, additions and removals happen.
        /// </summary>
        class EraseSecurityEventVisistor : IContextSecurityEventVisitor<ICacheDataManager>
        {
            private readonly bool _saveSecurityEvent;
            private readonly SiteKey _scopeKey;
            private readonly IDataSetWriter<LogEventInfo> _protocolWriter;

            public EraseSecurityEventVisistor(SiteKey scopeKey, bool saveSecurityEvent, IDataSetWriter<LogEventInfo> protocolWriter)
            {
                _saveSecurityEvent = saveSecurityEvent;
                _scopeKey = scopeKey;
                _protocolWriter = protocolWriter;
            }

            private static readonly ILog _log = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// For group creation both setter and fixer are Trace, which only logs. In save mode a
            /// missing group is added, while a cached one that fails the predicate is only traced
            /// and followed by a TrySave. In read mode the event is left unchanged.
            /// </summary>
            public void Visit(ICacheDataManager cacheDataManager, GroupCreateEvent groupCreateEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (groupCreateEvent == null)
                {
                    throw new ArgumentNullException("groupCreateEvent");
                }

                var groupsCollection = cacheDataManager.GetGroups();
                UpdateObject(
                    groupCreateEvent.Group,
                    groupsCollection,
                    cacheDataManager.GetGroupsCollectionName(),
                    SharePointGroup.IdSelector,
                    CreateSpGroupWithoutLoginName,
                    Trace<SharePointGroup>,
                    Trace<SharePointGroup>,
                    DoesNewObjectOverriteLoginName
                    );
            }

            public void Visit(ICacheDataManager cacheDataManager, GroupDeleteEvent groupDeleteEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (groupDeleteEvent == null)
                {
                    throw new ArgumentNullException("groupDeleteEvent");
                }

                var groupsCollection = cacheDataManager.GetGroups();
                // Group deletion goes through GetValue. Save mode removes the cached group and
                // saves; read mode fills an empty login name on the event from the cached group. A
                // group not in the cache is ignored in both modes.
                GetValue(groupDeleteEvent.Group, groupsCollection, SharePointGroup.IdSelector, SetLoginName);
            }

            public void Visit(ICacheDataManager cacheDataManager, GroupMemberAddEvent groupMemberAddEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (groupMemberAddEvent == null)
                {
                    throw new ArgumentNullException("groupMemberAddEvent");
                }

                // In read mode only groups without a login name are looked up, because
                // SetLoginName fills nothing otherwise. Save mode accepts any non-null group.
                if (IsPrincipalValid(groupMemberAddEvent.Group))
                {
                    UpdateGroup(cacheDataManager, groupMemberAddEvent.Group);
                }
            }

            public void Visit(ICacheDataManager cacheDataManager, GroupMemberDeleteEvent groupMemberDeleteEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (groupMemberDeleteEvent == null)
                {
                    throw new ArgumentNullException("groupMemberDeleteEvent");
                }

                if (IsPrincipalValid(groupMemberDeleteEvent.Group))
                {
                    UpdateGroup(cacheDataManager, groupMemberDeleteEvent.Group);
                }
            }

            public void Visit(ICacheDataManager cacheDataManager, RoleCreateEvent roleCreateEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (roleCreateEvent == null)
                {
                    throw new ArgumentNullException("roleCreateEvent");
                }

                var rolesCollection = cacheDataManager.GetRoles();
                UpdateObject(
                    roleCreateEvent.Role,
                    rolesCollection,
                    cacheDataManager.GetRolesCollectionName(),
                    SharePointRole.IdSelector,
                    CreateSpRoleWithoutNameAndPermissionMask,
                    Trace<SharePointRole>,
                    Trace<SharePointRole>,
                    DoesNewObjectOverriteLoginNameAndPermissionMask
                    );
            }

            public void Visit(ICacheDataManager cacheDataManager, RoleModifyEvent roleModifyEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (roleModifyEvent == null)
                {
                    throw new ArgumentNullException("roleModifyEvent");
                }

                // IsRoleValid also skips roles whose Id equals SharePointUtils.NotFoundRoleId, so
                // such roles are never looked up, added or corrected.
                if (IsRoleValid(roleModifyEvent.Role))
                {
                    UpdateRole(cacheDataManager, roleModifyEvent.Role);
                }
            }

            public void Visit(ICacheDataManager cacheDataManager, RoleBindUpdateEvent roleBindUpdateEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (roleBindUpdateEvent == null)
                {
                    throw new ArgumentNullException("roleBindUpdateEvent");
                }

                if (IsRoleValid(roleBindUpdateEvent.Role))
                {
                    UpdateRole(cacheDataManager, roleBindUpdateEvent.Role);
                }

                // The role and the principal are handled independently, so an event can update
                // both the roles and the groups collection.
                if (roleBindUpdateEvent.Principal != null)
                {
                    var group = roleBindUpdateEvent.Principal as SharePointGroup;
                    var propertyFix = false;

                    // In read mode, a principal whose runtime type is exactly SharePointPrincipal,
                    // not a subclass, is wrapped in a temporary group with the same Id and
                    // LoginName so the group cache can supply its name. Save mode never does this,
                    // so plain principals are not added to the group cache.
                    if (group == null && !_saveSecurityEvent && roleBindUpdateEvent.Principal.GetType() == typeof(SharePointPrincipal))
                    {
                        // Trying to convert principal to group
                        group = new SharePointGroup(roleBindUpdateEvent.Principal.Id)
                        {
                            LoginName = roleBindUpdateEvent.Principal.LoginName
                        };
                        propertyFix = true;
                    }

                    if (group != null && IsPrincipalValid(group))
                    {
                        _log.Trace("Event data: SharePointGroup type of principal.");
                        UpdateGroup(cacheDataManager, group);
                        // The temporary group is not the event's object, so a name filled from the
                        // cache must be copied back. Example: principal Id 7 has an empty login
                        // name and cached group 7 is named "Members". UpdateGroup sets the
                        // temporary group's LoginName to "Members", and this copies it to the
                        // principal.
                        if (propertyFix)
                        {
                            roleBindUpdateEvent.Principal.LoginName = group.LoginName;
                        }
                    }
                }
            }

            /// <summary>
            /// This event, like the other empty Visit overloads below, leaves both the cache and
            /// the event untouched in either mode.
            /// </summary>
            public void Visit(ICacheDataManager cacheDataManager, SCRemoveUserEvent scRemoveUserEvent)
            {
            }

            public void Visit(ICacheDataManager cacheDataManager, RoleDeleteEvent roleDeleteEvent)
            {
                if (cacheDataManager == null)
                {
                    throw new ArgumentNullException("cacheDataManager");
                }

                if (roleDeleteEvent == null)
                {
                    throw new ArgumentNullException("roleDeleteEvent");
                }

                var rolesCollection = cacheDataManager.GetRoles();
                // Same as group deletion, but read mode fills an empty role Name from the cached
                // role.
                GetValue(roleDeleteEvent.Role, rolesCollection, SharePointRole.IdSelector, SetLoginName);
            }

            /// <summary>
            /// Creator used in save mode for groups missing from the cache. The stored entry is a
            /// new SharePointGroup built from the event's group, not the event object itself.
            /// </summary>
            static SharePointGroup CreateSpGroupWithoutLoginName(SharePointGroup item)
            {
                _log.TraceFormat(CultureInfo.InvariantCulture, @"Cache {0} missed in sp cache. will add to cache without login name '{1}'.", item.Id, item.LoginName);
                return new SharePointGroup(item);
            }

            static SharePointRole CreateSpRoleWithoutNameAndPermissionMask(SharePointRole item)
            {
                _log.TraceFormat(CultureInfo.InvariantCulture, @"Cache {0} {1} missed in sp cache. will add to cache without name and maximumPermissions", item.Id, item.Name);
                return new SharePointRole(item);
            }

            /// <summary>
            /// Read mode: true only for a non-null group whose login name is null or empty. Save
            /// mode: true for any non-null group.
            /// </summary>
            private bool IsPrincipalValid(SharePointPrincipal item)
            {
                return item != null && (string.IsNullOrEmpty(item.LoginName) || _saveSecurityEvent);
            }

            private bool IsRoleValid(SharePointRole item)
            {
                // Like IsPrincipalValid but for role Name, and it always rejects a role carrying
                // NotFoundRoleId.
                return item != null && item.Id != SharePointUtils.NotFoundRoleId && (string.IsNullOrEmpty(item.Name) || _saveSecurityEvent);
            }

            /// <summary>
            /// Unlike group creation, this uses SetLoginName in read mode to fill the event from
            /// the cache, and ModifyLoginName in save mode to write the event's login name into the
            /// cached entry.
            /// </summary>
            private void UpdateGroup(ICacheDataManager cacheDataManager, SharePointGroup group)
            {
                var groupsCollection = cacheDataManager.GetGroups();
                UpdateObject(
                    group,
                    groupsCollection,
                    cacheDataManager.GetGroupsCollectionName(),
                    SharePointGroup.IdSelector,
                    CreateSpGroupWithoutLoginName,
                    SetLoginName,
                    ModifyLoginName,
                    DoesNewObjectOverriteLoginName
                    );
            }

            private void UpdateRole(ICacheDataManager cacheDataManager, SharePointRole role)
            {
                var rolesCollection = cacheDataManager.GetRoles();
                UpdateObject(
                    role,
                    rolesCollection,
                    cacheDataManager.GetRolesCollectionName(),
                    SharePointRole.IdSelector,
                    CreateSpRoleWithoutNameAndPermissionMask,
                    SetLoginName,
                    ModifyName,
                    DoesNewObjectOverriteLoginNameAndPermissionMask
                    );
            }

            /// <summary>
            /// True means the cached entry is current: same Id and ordinal-equal login names.
            /// UpdateObject corrects the cache only when this is false. A null and an empty login
            /// name count as different here.
            /// </summary>
            private static bool DoesNewObjectOverriteLoginName(SharePointGroup cachedGroup, SharePointGroup securityEvenGroup)
            {
                return cachedGroup.Id == securityEvenGroup.Id && string.Equals(cachedGroup.LoginName, securityEvenGroup.LoginName);
            }

            /// <summary>
            /// Same check for roles; only Id and Name are compared.
            /// </summary>
            private static bool DoesNewObjectOverriteLoginNameAndPermissionMask(SharePointRole cachedRole, SharePointRole securityEvenRole)
            {
                return cachedRole.Id == securityEvenRole.Id && string.Equals(cachedRole.Name, securityEvenRole.Name);
            }

            /// <summary>
            /// from is the event's group and to is the cached one, the order in which UpdateObject
            /// and GetValue pass them. Only an empty event login name is overwritten, with the
            /// cached value, so a name already on the event is kept.
            /// </summary>
            static void SetLoginName(SharePointGroup from, SharePointGroup to)
            {
                if (string.IsNullOrEmpty(from.LoginName))
                {
                    _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: login name is null, taking previous value from cache - {0} for group with id - {1}", to.LoginName, to.Id);
                    CopyLoginName(to, from);
                }
            }

            /// <summary>
            /// Role counterpart: an empty Name on the event role is taken from the cached role via
            /// SetName, whose first argument is the source.
            /// </summary>
            static void SetLoginName(SharePointRole from, SharePointRole to)
            {
                if (string.IsNullOrEmpty(from.Name))
                {
                    _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: name is null, taking previous value from cache - {0} for role with id - {1}", to.Name, to.Id);
                    SetName(to, from);
                }
            }

            /// <summary>
            /// from is the event's group and to is the cached entry, so the cache takes the event's
            /// login name. UpdateObject then persists it with TrySave. The trace prints the cached
            /// value first.
            /// </summary>
            static void ModifyLoginName(SharePointGroup from, SharePointGroup to)
            {
                _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: login name taken from security event - {0}, old login name from cache - {1}.", to.LoginName, from.LoginName);
                to.LoginName = from.LoginName;
            }
            
            static void ModifyName(SharePointRole from, SharePointRole to)
            {
                _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: name taken from security event - {0}, old name from cache - {1}.", to.Name, from.Name);
                to.Name = from.Name;
            }

            static void SetName(SharePointRole from, SharePointRole to)
            {
                to.Name = from.Name;
            }

            static void CopyLoginName(SharePointGroup from, SharePointGroup to)
            {
                to.LoginName = from.LoginName;
            }

            /// <summary>
            /// Used as both setter and fixer for create events, so those paths only log; it changes
            /// neither object.
            /// </summary>
            static void Trace<TObject>(TObject obj, TObject cachedObj)
            {
                _log.Trace("remove item from cache");
            }

            /// <summary>
            /// Shared routine for create and modify paths; a null obj is ignored. Save mode: a
            /// cached entry failing predicate is corrected by fixer and persisted with TrySave, a
            /// missing one is stored via creator and Save, and an up-to-date one is only traced.
            /// Read mode acts only on cached entries, where setter copies from the cache into obj;
            /// nothing is saved.
            /// </summary>
            private void UpdateObject<TObjectKey, TObject>(TObject obj, IPersistentKeyedValueCollection<SiteKey, TObjectKey, TObject> valuesCollection, string collectionName, Func<TObject, TObjectKey> keySelector, Func<TObject, TObject> creator, Action<TObject, TObject> setter, Action<TObject, TObject> fixer, Func<TObject, TObject, bool> predicate) where TObject : class
            {
                if (obj == null)
                {
                    return;
                }

                var key = keySelector(obj);
                // The lookup and any change or save below run inside one AutoLock scope on the
                // collection. It is disposed when the using block ends, including on the early
                // return or an exception.
                using (new AutoLock(valuesCollection))
                {
                    TObject cachedObj;
                    var cached = valuesCollection.TryGetValue(_scopeKey, key, out cachedObj);
                    if (_saveSecurityEvent)
                    {
                        if (cached)
                        {
                            if (!predicate(obj, cachedObj))
                            {
                                TraceOutdatedItem<TObjectKey, TObject>(_scopeKey, key);
                                fixer(obj, cachedObj);
                                valuesCollection.TrySave(_protocolWriter, collectionName);
                                // Returning here skips the up-to-date trace below, which applies
                                // only when predicate held.
                                return;
                            }

                            _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: {0} Id = '{1}' Key = '{2}' Is up-to-date", typeof(TObject), _scopeKey, key.ToString());
                        }
                        else
                        {
                            _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: {0} Id = '{1}' Key = '{2}' Not found. Adding to cache", typeof(TObject), _scopeKey, key.ToString());
                            valuesCollection.AddOrUpdate(_scopeKey, creator(obj));
                            valuesCollection.Save();
                        }
                    }
                    else
                    {
                        if (cached)
                        {
                            InvalidateCachedItem<TObjectKey, TObject>(_scopeKey, key);
                            setter(obj, cachedObj);
                        }
                    }
                }
            }

            /// <summary>
            /// Shared routine for delete events. Nothing happens when obj is null or has no entry
            /// under _scopeKey. Save mode removes the entry and calls Save; read mode passes obj
            /// and the cached entry to handler, which may fill the event's name.
            /// </summary>
            private void GetValue<TObjectKey, TObject>(TObject obj, IPersistentKeyedValueCollection<SiteKey, TObjectKey, TObject> valuesCollection, Func<TObject, TObjectKey> keySelector, Action<TObject, TObject> handler) where TObject : class
            {
                if (obj == null)
                {
                    return;
                }

                var key = keySelector(obj);
                using (new AutoLock(valuesCollection))
                {
                    TObject cachedObj;
                    var cached = valuesCollection.TryGetValue(_scopeKey, key, out cachedObj);

                    if (cached)
                    {
                        if (_saveSecurityEvent)
                        {
                            _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: {0} Id = '{1}' Key = '{2}' Found. May remove", typeof(TObject), _scopeKey.Id, key.ToString());
                            valuesCollection.Remove(_scopeKey, key);
                            valuesCollection.Save();
                        }
                        else
                        {
                            InvalidateCachedItem<TObjectKey, TObject>(_scopeKey, key);
                            handler(obj, cachedObj);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes a trace entry only; the caller applies the fixer and saves.
            /// </summary>
            private static void TraceOutdatedItem<TObjectKey, TObject>(SiteKey scopeId, TObjectKey key)
            {
                _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: {0} Id = '{1}' Key = '{2}' Need to update", typeof(TObject), scopeId.Id, key.ToString());
            }

            /// <summary>
            /// Writes a trace entry only and changes no collection. Read-mode callers run it just
            /// before copying cached values into the event.
            /// </summary>
            private static void InvalidateCachedItem<TObjectKey, TObject>(SiteKey scopeId, TObjectKey key)
            {
                _log.TraceFormat(CultureInfo.InvariantCulture, @"Event data: {0} Id = '{1}' Key = '{2}' Removing from cache", typeof(TObject), scopeId.Id, key.ToString());
            }
            
            /// <summary>
            /// These inheritance and site administrator events are not mapped to any group or role
            /// entry, so each Visit has an empty body.
            /// </summary>
            public void Visit(ICacheDataManager cacheDataManager, RoleBreakInheritanceEvent roleBreakInheritanceEvent)
            {
            }

            public void Visit(ICacheDataManager cacheDataManager, RoleBindInheritEvent roleBindInheritEvent)
            {
            }

            public void Visit(ICacheDataManager cacheDataManager, RoleBindBreakInheritEvent roleBindBreakInheritEvent)
            {
            }

            public void Visit(ICacheDataManager cacheDataManager, SiteAdministratorsMemberAddEvent siteAdministratorsMemberAddEvent)
            {
            }

            public void Visit(ICacheDataManager cacheDataManager, SiteAdministratorsMemberDeleteEvent siteAdministratorsMemberDeleteEvent)
            {
            }
        }

        #endregion
    }
}
