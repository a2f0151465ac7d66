/*
 * Fills a shared AccountTable with the local groups, users and group memberships of one server,
 * using the NetApi calls wrapped in the native methods region and SID lookups through a resolver
 * built for that server. EnumerateLocalUsersAndGroups runs the work in a fixed order: it registers
 * the local groups and keeps them in a separate table, then enumerates users, then attaches the
 * members of each kept group. Each account is passed through accountTable.Update, and its type and
 * DownLevelLogonName are filled in only when Update returns true. Failures are caught per step or
 * per item and reported to the error listener as warnings, so the run goes on past a failed
 * lookup. GetUserPrimaryGroup and EnumerateLocalUsers can be overridden, and
 * NetAppLocalUsersCollector uses this to swap in a constant primary group and the
 * display-information user walk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using FSCRLib;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ShareAnalysis;
using static FSCRLib.ServerAnalysis.ServerHelper;

namespace FSCRLib.StaticReports
{
    partial class LocalUsersCollector
    {
        /// <summary>
        /// Server that every NetApi and lookup call in this collector targets; it is read from
        /// node.ServerData in the constructor.
        /// </summary>
        string _serverName;
        /// <summary>
        /// Account domain SID used when a looked-up SID has no AccountDomainSid, and as the base of
        /// the primary-group SID in EnumerateLocalUsers2.
        /// </summary>
        SecurityIdentifier _domainSid;
        SidResolver _sidResolver = new SidResolver();

        /// <summary>
        /// NetBIOS name used to build "name\account" logon names when a SID cannot be resolved.
        /// </summary>
        string _domainName;

        IErrorListener _errorListener;

        internal LocalUsersCollector(BaseNode node, IErrorListener errorListener)
        {
            _serverName = node.ServerData.ServerName;

            // Replaces the field-initialized resolver with one constructed with this server's
            // name.
            _sidResolver=new SidResolver(new [] { _serverName });
            _domainSid = node.ServerData.AccountDomainSid;
            _domainName = node.ServerData.NetBiosName;

            _errorListener = errorListener;
        }

        #region Local Users and Groups enumeration

        /// <summary>
        /// Runs three steps in order, each in its own try, so a failure in one step still lets the
        /// next one run. The groups must be collected first because their table drives the member
        /// pass at the end; if that step throws, localAdmins stays the empty table created here and
        /// the member loop does nothing.
        /// </summary>
        public void EnumerateLocalUsersAndGroups(AccountTable accountTable)
        {
            AccountTable localAdmins = new AccountTable();
            try
            {
                localAdmins = EnumerateLocalAdmins(_serverName, accountTable);
            }
            catch (Exception e)
            {
                // The warning carries the resource message formatted with the server name and the
                // exception message; the full exception goes only to the trace.
                string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                Tracer.TraceFormatInfo("Failed to enumerate local Administrators members on the '{0}' : {1}", _serverName, e);
                _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, _serverName, Funcs.CurrentCultureFormatter(err, _serverName, e.Message)));
            }

            try
            {
                // This step writes into accountTable only; the member pass below does not read its
                // result.
                EnumerateLocalUsers(_serverName, accountTable);
            }
            catch (Exception e)
            {
                string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                Tracer.TraceFormatInfo("Failed to enumerate local Users member information on the '{0}' : {1}", _serverName, e);
                _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, _serverName, Funcs.CurrentCultureFormatter(err, _serverName, e.Message)));
            }

            // Each group has its own try, so a group whose members cannot be read is reported and
            // the remaining groups are still processed.
            foreach (AccountData localAdmin in localAdmins.Keys)
            {
                try
                {
                    EnumerateLocalAdminMembers(_serverName, localAdmin, accountTable);
                }
                catch (Exception e)
                {
                    string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo("Failed to enumerate local admin members on the '{0}' : {1}", localAdmin.DownLevelLogonName, _serverName, e);
                    _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, _serverName, Funcs.CurrentCultureFormatter(err, _serverName, e.Message)));
                }
            }
        }

        /// <summary>
        /// Looks up the SID of each group returned by GetLocalAdminGroups and registers it in
        /// accountTable as a group. It also puts the group into a new table, which is returned to
        /// drive the member pass. A group whose lookup fails is reported and left out of the
        /// returned table.
        /// </summary>
        AccountTable EnumerateLocalAdmins(string server, AccountTable accountTable)
        {
            AccountTable localAdmins = new AccountTable();
            
            string localAdminsGroupName = null;
            string[] groupAccountName;

            foreach (var localAdminsGroup in GetLocalAdminGroups(server))
            {
                AccountData sid = null;

                try
                {
                    SecurityIdentifier groupSID = LookupAccountName(server, localAdminsGroup.GroupName);

                    // A SID without an account domain part is filed under the collector's domain
                    // SID, the same rule used for users and members below.
                    if (groupSID.AccountDomainSid != null)
                        sid = new AccountData(groupSID, groupSID.AccountDomainSid);
                    else
                        sid = new AccountData(groupSID, _domainSid);

                    // Update takes the entry by ref, and its result decides whether the fields
                    // below are set; when it returns false, the entry is kept as Update left it,
                    // with no type or name assigned here.
                    if (accountTable.Update(ref sid))
                    {
                        sid.Type = AccountType.Group;

                        // The SID string is a placeholder that every branch below overwrites; it
                        // stays only if ResolveSid throws.
                        sid.DownLevelLogonName = groupSID.Value;
                        if (_sidResolver.ResolveSid(groupSID, out localAdminsGroupName))
                        {
                            // A resolved name of the form "X\Y" keeps its domain part but takes
                            // the account part from the enumerated group name. For example, a
                            // resolved "SRV\Admins" for the enumerated group "Admins" gives
                            // "SRV\Admins". A name of any other shape is used as resolved.
                            groupAccountName = localAdminsGroupName.Split('\\');

                            if (groupAccountName.Length == 2)
                            {
                                sid.DownLevelLogonName = Funcs.Formatter("{0}\\{1}", groupAccountName[0], localAdminsGroup.GroupName);
                            }
                            else
                            {
                                sid.DownLevelLogonName = localAdminsGroupName;
                            }
                        }
                        else
                        {
                            sid.DownLevelLogonName = Funcs.Formatter("{0}\\{1}", _domainName, localAdminsGroup.GroupName);
                        }
                    }
                    // The group is added even when Update returned false, so a group already in
                    // accountTable still takes part in the member pass. The name format matters
                    // there, because EnumerateLocalAdminMembers uses the text after the backslash
                    // as the group name.
                    localAdmins.Put(sid);
                }
                catch (Exception e)
                {
                    string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo("Unable to lookup sid for the local group '{0}' : {1}", localAdminsGroup.GroupName, e);
                    _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, server, Funcs.CurrentCultureFormatter(err, e.Message)));
                }
            }
            
            return localAdmins;
        }

        /// <summary>
        /// Alternative user walk that lists user names through NetQueryDisplayInformation and asks
        /// GetUserPrimaryGroup for each user's primary group. For each name it registers the user
        /// account, then registers the primary group and records the user as a member of it.
        /// </summary>
        protected void EnumerateLocalUsers2(string server, AccountTable accountTable)
        {
            AccountData localUser = null;
            string userName;
            // Base SID that SetRidToSid combines with each user's primary group id to form that
            // group's SID.
            SecurityIdentifier groupSID = new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, _domainSid);

            List<string> usersList = GetNetDisplayUsers(server).ConvertAll(l => { return l.usri1_name; });

            foreach (var name in usersList)
            {
                SecurityIdentifier sid = null;
                userName = name;
                // Reset for each user, so a failed lookup leaves null here rather than the
                // previous user's account.
                localUser = null;

                try
                {
                    sid = LookupAccountName(server, userName);

                    if (sid.AccountDomainSid != null)
                        localUser = new AccountData(sid, sid.AccountDomainSid);
                    else
                        localUser = new AccountData(sid, _domainSid);

                    if (accountTable.Update(ref localUser))
                    {
                        localUser.Type = AccountType.User;

                        localUser.DownLevelLogonName = sid.Value;
                        string downLevelLogonName;

                        if (_sidResolver.ResolveSid(sid, out downLevelLogonName))
                        {
                            localUser.DownLevelLogonName = downLevelLogonName;
                        }
                        else
                        {
                            // An unresolved user is named from the collector's NetBIOS name and
                            // the enumerated user name.
                            localUser.DownLevelLogonName = Funcs.Formatter("{0}\\{1}", _domainName, userName);
                        }
                    }
                }
                catch(Exception e)
                {
                    string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo("Unable to lookup sid for the local user '{0}' : {1}", userName, e);
                    _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, server, Funcs.CurrentCultureFormatter(err, e.Message)));
                }

                // resolve user's membership. Only local groups and builtin groups are necessary
                AccountData memberOf = null;
                try
                {
                    // With the NetAppLocalUsersCollector override, this returns a constant and
                    // makes no per-user NetUserGetInfo call.
                    int groupId = GetUserPrimaryGroup(server, userName);
                    SecurityIdentifier groupSid = SetRidToSid(groupSID, groupId);

                    if (groupSid.AccountDomainSid != null)
                        memberOf = new AccountData(groupSid, groupSid.AccountDomainSid);
                    else
                        memberOf = new AccountData(groupSid, _domainSid);

                    // On this path only the name of a newly updated group is set; Type is not
                    // assigned.
                    if (accountTable.Update(ref memberOf))
                    {
                        memberOf.DownLevelLogonName = groupSid.Value;

                        string downlevelLogonName;
                        if (_sidResolver.ResolveSid(groupSid, out downlevelLogonName))
                        {
                            memberOf.DownLevelLogonName = downlevelLogonName;
                        }
                    }

                    // If the user lookup above failed, localUser is still null, so this call
                    // throws and the catch below reports a second warning for the same user.
                    localUser.PutMemberOf(memberOf);
                }
                catch (Exception e)
                {
                    string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo("Unable to lookup sid for the local user '{0}' : {1}", userName, e);
                    _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, server, Funcs.CurrentCultureFormatter(err, e.Message)));
                }
            }
        }

        /// <summary>
        /// Reads the members of one collected group and links each member account to it through
        /// PutMemberOf. Each member is registered in accountTable as a user or a group according to
        /// its SidNameUse.
        /// </summary>
        void EnumerateLocalAdminMembers(string server, AccountData localAdmin, AccountTable accountTable)
        {
            List<LocalGroupMembersInfo2> membersList = new List<LocalGroupMembersInfo2>();
            // The group name is the part after the first backslash of the name set in
            // EnumerateLocalAdmins. If the name has no backslash, groupInfo[1] throws inside the
            // try below, the error is reported and membersList stays empty.
            string[] groupInfo = localAdmin.DownLevelLogonName.Split('\\');

            try
            {
                membersList = GetLocalGroupMembers(server, groupInfo[1]);
            }
            catch (Exception e)
            {
                string err = Properties.Resources.LocalUsersAndGroupsEnumError;
                Tracer.TraceFormatInfo("Unable to resolve membership of '{0}' : {1}", localAdmin.DownLevelLogonName, e);
                _errorListener.Add(new FSCRLib.ServerSessions.Error(FSCRLib.ServerSessions.SeverityLevel.Warning, server, Funcs.CurrentCultureFormatter(err, server, e.Message)));
            }

            AccountData memberAccount;
            foreach (var member in membersList)
            {
                SecurityIdentifier sid = member.Sid;
                memberAccount = null;

                // The domain is the SID's own account domain if it has one, the null SID for
                // well-known groups, and otherwise the collector's domain SID.
                if (sid.AccountDomainSid != null)
                    memberAccount = new AccountData(sid, sid.AccountDomainSid);
                else if (member.SidUsage == SidNameUse.SidTypeWellKnownGroup)
                    memberAccount = new AccountData(sid, new SecurityIdentifier(WellKnownSidType.NullSid, null));
                else
                    memberAccount = new AccountData(sid, _domainSid);

                if (accountTable.Update(ref memberAccount))
                {
                    // SidTypeGroup and SidTypeWellKnownGroup become groups; every other SID use is
                    // recorded as a user.
                    if (member.SidUsage == SidNameUse.SidTypeGroup || member.SidUsage == SidNameUse.SidTypeWellKnownGroup)
                        memberAccount.Type = AccountType.Group;
                    else
                        memberAccount.Type = AccountType.User;


                    // A SID without an account domain takes its SID string as the name, replaced
                    // by the resolved name when resolution succeeds; a domain SID uses the domain
                    // and name returned by the API.
                    if (sid.AccountDomainSid == null)
                    {
                        memberAccount.DownLevelLogonName = sid.Value;

                        string downlevelLogonName;

                        if (_sidResolver.ResolveSid(sid, out downlevelLogonName))
                        {
                            memberAccount.DownLevelLogonName = downlevelLogonName;
                        }
                    }
                    else
                    {
                        memberAccount.DownLevelLogonName = member.DomainAndName;
                    }
                }

                // Membership is recorded whether or not Update returned true.
                memberAccount.PutMemberOf(localAdmin);
            }
            
        }

        #endregion


        #region Native methods

        /// <summary>
        /// Win32 ERROR_MORE_DATA, returned by the paged NetApi calls when more entries remain;
        /// GetNetUsers and GetNetDisplayUsers keep looping while they get it.
        /// </summary>
        const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// Enumerates every local group on the server at level 0 in a single call, with
        /// uint.MaxValue as the preferred length so all entries come back in one buffer. Any
        /// nonzero result throws a Win32Exception before the buffer is read.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        static List<LOCALGROUP_INFO_0> GetLocalAdminGroups(string server)
        {
            List<LOCALGROUP_INFO_0> list = new List<LOCALGROUP_INFO_0>();

            IntPtr buff, temp;
            int res;

            uint entries = 0, total = 0;
            IntPtr resumeHandle = System.IntPtr.Zero;
            buff = System.IntPtr.Zero;

            res = NetApiWrapper.NativeMethods.NetLocalGroupEnum(server, 0, out buff, uint.MaxValue, out entries, out total, ref resumeHandle);

            if(res != 0) throw new Win32Exception(res);

            try
            {
                temp = buff;

                // The buffer holds the structures back to back; each is copied out with
                // PtrToStructure, and the pointer moves on by the structure's marshaled size. The
                // list must be complete before the finally frees buff.
                for (int i = 0; i < (long)entries; i++)
                {
                    LOCALGROUP_INFO_0 info = (LOCALGROUP_INFO_0)System.Runtime.InteropServices.Marshal.PtrToStructure(temp, typeof(LOCALGROUP_INFO_0));
                    list.Add(info);

                    temp = new IntPtr(temp.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(info));
                }
            }
            finally 
            {
                res = NetApiWrapper.NativeMethods.NetApiBufferFree(buff);
            }

            return list;
        }

        /// <summary>
        /// Enumerates domain groups at level 2 with NetGroupEnum, using the same single-call,
        /// read-and-free pattern.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        static List<GROUP_INFO_2> GetDomainGroups(string server)
        {

            List<GROUP_INFO_2> list = new List<GROUP_INFO_2>();

            IntPtr buff, temp;
            int res;

            uint entries = 0, total = 0;
            IntPtr resumeHandle = System.IntPtr.Zero;
            buff = System.IntPtr.Zero;

            res = NetApiWrapper.NativeMethods.NetGroupEnum(server, 2, out buff, uint.MaxValue, out entries, out total, ref resumeHandle);

            if (res != 0) throw new Win32Exception(res);

            try
            {
                temp = buff;

                for (int i = 0; i < (long)entries; i++)
                {
                    GROUP_INFO_2 info = (GROUP_INFO_2)System.Runtime.InteropServices.Marshal.PtrToStructure(temp, typeof(GROUP_INFO_2));
                    list.Add(info);

                    temp = new IntPtr(temp.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(info));
                }
            }
            finally
            {
                res = NetApiWrapper.NativeMethods.NetApiBufferFree(buff);
            }

            return list;
        }

        /// <summary>
        /// Lists the members of groupName at level 2 and wraps each raw LOCALGROUP_MEMBERS_INFO_2
        /// in a LocalGroupMembersInfo2, which supplies the Sid, SidUsage and DomainAndName that
        /// EnumerateLocalAdminMembers reads.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        static List<LocalGroupMembersInfo2> GetLocalGroupMembers(string server, string groupName)
        {
            List<LocalGroupMembersInfo2> list = new List<LocalGroupMembersInfo2>();

            IntPtr buff, temp;
            int res;

            uint entries = 0, total = 0;
            IntPtr resumeHandle = System.IntPtr.Zero;
            buff = System.IntPtr.Zero;

            res = NetApiWrapper.NativeMethods.NetLocalGroupGetMembers(server, groupName, 2, out buff, uint.MaxValue, out entries,
                                                                      out total, ref resumeHandle);

            if (res != 0) throw new Win32Exception(res);

            try
            {
                temp = buff;

                for (int i = 0; i < (long)entries; i++)
                {
                    LOCALGROUP_MEMBERS_INFO_2 info = (LOCALGROUP_MEMBERS_INFO_2)System.Runtime.InteropServices.Marshal.PtrToStructure(temp,
                        typeof(LOCALGROUP_MEMBERS_INFO_2));
                    list.Add(new LocalGroupMembersInfo2(info));

                    temp = new IntPtr(temp.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(info));
                }
            }
            finally
            {
                res = NetApiWrapper.NativeMethods.NetApiBufferFree(buff);
            }

            return list;
        }

        /// <summary>
        /// Returns list of user on the provided server.
        /// </summary>
        /// <param name="server">Server name</param>
        /// <returns>List of server users</returns>
        static List<T> GetNetUsers<T>(string server)
        {
            uint level;
            // The info level follows T: USER_INFO_0 gives level 0 and USER_INFO_3 gives level 3,
            // and any other type throws before any native call is made.
            if (typeof(T) == typeof(USER_INFO_0))
                level = 0;
            else if (typeof(T) == typeof(USER_INFO_3))
                level = 3;
            else
                throw new ArgumentOutOfRangeException("GetNetUsers called with an unexpected type", typeof(T), null);

            uint filter = 0;
            List<T> list = new List<T>();

            IntPtr resumeHandle = IntPtr.Zero;
            IntPtr buff, temp;
            int res;

            uint entries = 0, total = 0;

            buff = IntPtr.Zero;
            res = 0;

            // Calls NetUserEnum again while it returns ERROR_MORE_DATA. resumeHandle is passed by
            // ref, so each call continues where the last one stopped, and each batch buffer is
            // freed in the finally before the next call.
            do
            {
                res = NetApiWrapper.NativeMethods.NetUserEnum(server, level, filter, out buff, uint.MaxValue,
                    out entries, out total, ref resumeHandle);

                if (res != 0 && res != ERROR_MORE_DATA) throw new Win32Exception(res);

                try
                {
                    temp = buff;

                    for (int i = 0; i < (long)entries; i++)
                    {
                        T user = (T)Marshal.PtrToStructure(temp, typeof(T));
                        list.Add(user);

                        temp = new IntPtr(temp.ToInt64() + Marshal.SizeOf(user));
                    }
                }
                finally
                {
                    NetApiWrapper.NativeMethods.NetApiBufferFree(buff);
                }

            } while (res == ERROR_MORE_DATA);

            return list;
        }

        /// <summary>
        /// Pages through user display information at level 1, collecting NET_DISPLAY_USER entries;
        /// EnumerateLocalUsers2 uses only their usri1_name.
        /// </summary>
        static List<NET_DISPLAY_USER> GetNetDisplayUsers(string server)
        {

            List<NET_DISPLAY_USER> ret = new List<NET_DISPLAY_USER>();

            uint level = 1, resumeHandle = 0, PreferredMaximumLength = 100;
            uint returnedEntryCount = 0;
            IntPtr buff = IntPtr.Zero, temp, dispStructPtr = IntPtr.Zero;

            int res = 0;

            do
            {
                // The resume index is passed by value, so the loop has to carry it forward itself
                // from the returned entries.
                res = NetApiWrapper.NativeMethods.NetQueryDisplayInformation(server, level, resumeHandle, PreferredMaximumLength, uint.MaxValue, out returnedEntryCount, out buff);

                if (res != 0 && res != ERROR_MORE_DATA) throw new Win32Exception(res);

                try
                {
                    temp = buff;
                    for (int i = 0; i < returnedEntryCount; i++)
                    {
                        NET_DISPLAY_USER dispData = (NET_DISPLAY_USER)Marshal.PtrToStructure(temp, typeof(NET_DISPLAY_USER));
                        ret.Add(dispData);

                        temp = new IntPtr(temp.ToInt64() + Marshal.SizeOf(dispData));
                        // Each entry's usri1_next_index overwrites the index, so after a batch it
                        // holds the last entry's value, which the next call resumes from.
                        resumeHandle = dispData.usri1_next_index;
                    }
                }finally
                {
                    NetApiWrapper.NativeMethods.NetApiBufferFree(buff);
                }

            }while (res == ERROR_MORE_DATA);

            return ret;
        }

        /// <summary>
        /// Reads a single user's USER_INFO_3; the structure is copied out of the buffer before the
        /// buffer is freed.
        /// </summary>
        static USER_INFO_3 GetNetUser(string server, string userName)
        {
            IntPtr buf = IntPtr.Zero;

            int res = NetApiWrapper.NativeMethods.NetUserGetInfo(server, userName, 3, out buf);
            if (res != 0) throw new Win32Exception(res);

            USER_INFO_3 userInfo = (USER_INFO_3)Marshal.PtrToStructure(buf, typeof(USER_INFO_3));

            res = NetApiWrapper.NativeMethods.NetApiBufferFree(buf);
            return userInfo;
        }

        #endregion

        /// <summary>
        /// Virtual so that a subclass can supply the primary group id without this NetUserGetInfo
        /// call; NetAppLocalUsersCollector returns a constant.
        /// </summary>
        protected virtual int GetUserPrimaryGroup(string server, string userName)
        {
            return GetNetUser(server, userName).usri3_primary_group_id;
        }
    }
}
