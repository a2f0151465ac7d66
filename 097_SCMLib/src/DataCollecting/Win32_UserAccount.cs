/*
 * Builds user-account records for one server and keeps every property in the inherited values map.
 * It reports its class name as Win32_UserAccount. One constructor reads an ADSI user object, and
 * the other looks a name up through NetUserGetInfo level 20. Both fill details only when
 * LocalAccount is true, and both run FillPath in a finally block. EnumLocalUsers lazily pages user
 * names out of NetUserEnum and builds one account per name, so each yielded name costs a further
 * NetUserGetInfo call.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Collections;

using static SCMLib.ServerAnalysis.Native.NativeMethods;
using SCMLib.ServerAnalysis;
using ActiveDs;
using SCMLib.Win32Api;

namespace SCMLib.DataCollecting
{
    public class Win32_UserAccount : Win32_Account
    {
        public const string ClassName = "Win32_UserAccount";

        /// <summary>
        /// Bits of the flags field returned by NetUserGetInfo level 20. The type mask keeps only
        /// the account-type bits, so for example 0x0202 &amp; 0x3B00 gives 0x0200.
        /// </summary>
        private const int UF_ACCOUNTDISABLE = 0x0002;
        private const int UF_LOCKOUT = 0x0010;
        private const int UF_PASSWD_CANT_CHANGE = 0x0040;
        private const int UF_ACCOUNT_TYPE_MASK = 0x3B00;
        private const int UF_DONT_EXPIRE_PASSWD = 0x10000;
        private const int UF_PASSWORD_EXPIRED = 0x800000;

        /// <summary>
        /// The same bit values as the constants, typed for the ADSI "UserFlags" attribute read by
        /// the first constructor.
        /// </summary>
        [Flags]
        private enum UserFlags
        {
            PasswordCantChange = 0x0040,
            AccountTypeMask = 0x3B00,
            DontExpirePassword = 0x10000,
            PasswordExpired = 0x800000
        }

        public Win32_UserAccount(ServerData server, IADsUser user)
            : base(server, user)
        {
            // Defaults are set first, so a non-local account keeps SIDType 1, Status "Degraded"
            // and a null SID after the early return.
            InitCommmon();
            try
            {
                if (!LocalAccount)
                    return;
                // Only AccountType and the three password properties come from these bits.
                // Disabled and Lockout come from the ADSI object's own properties.
                var flags = (UserFlags)user.Get("UserFlags");
                AccountType = (int)flags & (int)UserFlags.AccountTypeMask;
                FullName = user.FullName;
                Disabled = user.AccountDisabled;
                Lockout = user.IsAccountLocked;
                PasswordChangeable = (flags & UserFlags.PasswordCantChange) != UserFlags.PasswordCantChange;
                PasswordExpires = (flags & UserFlags.DontExpirePassword) != UserFlags.DontExpirePassword;
                PasswordExpired = (flags & UserFlags.PasswordExpired) == UserFlags.PasswordExpired;
            }
            finally
            {
                // Runs on the early return and when a read throws, so the path is always filled.
                FillPath(server);
            }
        }

        public Win32_UserAccount(ServerData server, string username, SecurityIdentifier sid = null)
            : base(server, username)
        {
            InitCommmon();
            try
            {
                if (!LocalAccount)
                {
                    // For a non-local name the SID is whatever the caller passed, possibly null.
                    SID = sid;
                    return;
                }
                IntPtr buf;
                var ret = NetApiWrapper.NetUserGetInfo(server.ServerName, Name, 20, out buf);
                NetworkManagement.ThrowExceptionForWin32Error(ret);
                UserInfo20 info;
                try
                {
                    info = Marshal.PtrToStructure(buf, typeof(UserInfo20)) as UserInfo20;
                    // Takes the administrator SID of the server's account domain and swaps its
                    // last sub-authority for the user's RID. For example, domain S-1-5-21-a-b-c
                    // with rid 1001 gives S-1-5-21-a-b-c-1001.
                    SID = SidChangeRid(new SecurityIdentifier(WellKnownSidType.AccountAdministratorSid, server.AccountDomainSid), info.rid);
                    // Recomputed from the rebuilt SID: a SID with no account domain, or one in the
                    // server's domain, counts as local.
                    LocalAccount = SID.AccountDomainSid == null || server.AccountDomainSid.IsEqualDomainSid(SID);
                    Description = info.comment;
                }
                finally
                {
                    // PtrToStructure has already copied the string fields into managed strings, so
                    // info stays usable after the native buffer is freed.
                    NetApiWrapper.NetApiBufferFree(buf);
                }
                FullName = info.full_name;
                // The flag tests below come from the copied structure, not from the freed buffer.
                AccountType = info.flags & UF_ACCOUNT_TYPE_MASK;
                Disabled = (info.flags & UF_ACCOUNTDISABLE) == UF_ACCOUNTDISABLE;
                Lockout = (info.flags & UF_LOCKOUT) == UF_LOCKOUT;
                PasswordChangeable = (info.flags & UF_PASSWD_CANT_CHANGE) != UF_PASSWD_CANT_CHANGE;
                PasswordExpires = (info.flags & UF_DONT_EXPIRE_PASSWD) != UF_DONT_EXPIRE_PASSWD;
                PasswordExpired = (info.flags & UF_PASSWORD_EXPIRED) == UF_PASSWORD_EXPIRED;
            }
            finally
            {
                FillPath(server);
            }
        }
        public static IEnumerable<Win32_UserAccount> EnumLocalUsers(ServerData serverData, ErrorHandler handler)
        {
            return EnumUsersInternal(serverData, handler);
        }
        /// <summary>
        /// An iterator, so no Net API call happens until the result is enumerated.
        /// </summary>
        private static IEnumerable<Win32_UserAccount> EnumUsersInternal(ServerData server, ErrorHandler handler)
        {
            // -1 lets NetUserEnum allocate a buffer large enough for all entries. The filter
            // limits results to normal accounts.
            const int MAX_PREFERRED_LENGTH = -1;
            const int FILTER_NORMAL_ACCOUNT = 0x0002;
            IntPtr bufptr;
            int entriesread;
            int totalentries;
            // Starts at 0 and is updated by each call, so the next loop pass resumes after the
            // last batch.
            int resume_handle = 0;
            do
            {
                var ret = NetApiWrapper.NetUserEnum(server.ServerName, 0, FILTER_NORMAL_ACCOUNT, out bufptr, MAX_PREFERRED_LENGTH, out entriesread, out totalentries, ref resume_handle);
                NetworkManagement.ThrowExceptionForWin32Error(ret);
                try
                {
                    // A level 0 buffer is an array of pointers to names, so entry n sits n *
                    // IntPtr.Size bytes from the start.
                    for (var offset = 0; offset < entriesread; offset++)
                        yield return new Win32_UserAccount(server, Marshal.PtrToStringUni(Marshal.ReadIntPtr(new IntPtr(bufptr.ToInt64() + offset * IntPtr.Size))));
                }
                finally
                {
                    // Runs once the caller has consumed the batch or disposes the enumerator
                    // early.
                    NetApiWrapper.NetApiBufferFree(bufptr);
                }
            } while (entriesread < totalentries);
        }
        protected override string className { get { return ClassName; } }

        private void InitCommmon()
        {
            SIDType = 1;
            Status = "Degraded";
            SID = null;
        }
        public static bool Exists(ServerData server, string username)
        {
            var fullname = username.Split('\\');
            // "SRV1\bob" queries server SRV1 for bob, while "bob" queries server.ServerName. Any
            // segment after the second is ignored.
            var serverName = fullname.Length == 1 ? server.ServerName : fullname[0];
            if (fullname.Length > 1)
                username = fullname[1];
            IntPtr buf;
            // Level 23 is used only as a probe. Any nonzero status, error or missing user, yields
            // false, and a buffer is freed only on success.
            var ret = NetApiWrapper.NetUserGetInfo(serverName, username, 23, out buf);
            if (ret == 0)
                NetApiWrapper.NetApiBufferFree(buf);
            return ret == 0 ? true : false;
        }


        /// <summary>
        /// Returns copy of the specified <paramref name="sid"/> with last RID replaced by the <paramref name="newRid"/> .
        /// </summary>
        public static SecurityIdentifier SidChangeRid(SecurityIdentifier sid, int newRid)
        {
            // The binary SID is copied into unmanaged memory because the AdvApi sub-authority
            // helpers work on native pointers.
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            var ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, ptr, bytes.Length);
                // The count gives the index of the last sub-authority, which is then overwritten
                // in place.
                var rids_count = Marshal.ReadInt32(AdvApiWrapper.GetSidSubAuthorityCount(ptr));
                Marshal.WriteInt32(AdvApiWrapper.GetSidSubAuthority(ptr, rids_count - 1), newRid);
                // The constructor reads the SID from ptr before the finally block frees it.
                return new SecurityIdentifier(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Hashing and equality both go through ToString, keeping them consistent: equal strings
        /// give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return ToString().Equals(obj.ToString());
        }
        #region Properties

        /// <summary>
        /// Each getter casts the stored entry back. Only SIDType, Status and SID are set for every
        /// instance; the other entries are set only for local accounts.
        /// </summary>
        public int AccountType { get { return (int)values["AccountType"]; } private set { values["AccountType"] = value; } }
        public bool Disabled { get { return (bool)values["Disabled"]; } private set { values["Disabled"] = value; } }
        public string FullName { get { return values["FullName"] as string; } private set { values["FullName"] = value; } }
        public bool Lockout { get { return (bool)values["Lockout"]; } private set { values["Lockout"] = value; } }
        public bool PasswordChangeable { get { return (bool)values["PasswordChangeable"]; } private set { values["PasswordChangeable"] = value; } }
        public bool PasswordExpires { get { return (bool)values["PasswordExpires"]; } private set { values["PasswordExpires"] = value; } }
        public bool PasswordExpired { get { return (bool)values["PasswordExpired"]; } private set { values["PasswordExpired"] = value; } }
        public byte SIDType { get { return (byte)values["SIDType"]; } private set { values["SIDType"] = value; } }
        public string Status { get { return values["Status"] as string; } private set { values["Status"] = value; } }

        #endregion
    }
}
