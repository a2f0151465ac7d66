/*
 * Represents an account as a stored binary SID plus, for SIDs with no account domain of their own,
 * a binary domain SID. Equality is defined over those bytes, so instances can serve as keys in
 * AccountTable caches. Each instance holds a bag of direct group memberships filled through
 * PutMemberOf and ReplaceMemberOf. GetFullMemberOfSet walks these links recursively, together with
 * the implicit well-known groups picked by EveryoneAtTail, and collects the groups reachable
 * through accounts that pass a domain filter and a skip list. A static constructor prepares the
 * two well-known accounts that walk draws on, and other helpers expose the SID bytes to native
 * code and choose a default user-or-group type for a SID.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace FSCRLib.StaticReports
{
    //Effective permissions are calculated for _account_
    //Account represents a principal that calculation is done for
    public class AccountData
    {
        /// <summary>
        /// Binary form of the account SID; Equals compares it byte-wise and Sid rebuilds a
        /// SecurityIdentifier from it on each read.
        /// </summary>
        byte[] binSid;
        /// <summary>
        /// Binary domain SID, set only when the account SID has no AccountDomainSid of its own and
        /// null otherwise, which is what HasAccountDomain tests.
        /// </summary>
        byte[] binDomSid;
        /// <summary>
        /// Direct memberships, kept free of equal duplicates by PutMemberOf and shared with any
        /// ShallowCopy of this instance.
        /// </summary>
        LinkedList<AccountData> memberof = new LinkedList<AccountData>(); //doesnt affect equality, just a bag
        /// <summary>
        /// Computed once in the constructor from the SID and, when one is stored, the domain SID,
        /// so it follows the same fields Equals compares.
        /// </summary>
        int hashCode;
        string dlln;
        AccountType accountType;

        public AccountData(SecurityIdentifier sid, SecurityIdentifier domainSid)
        {
            if (null == sid) throw new ArgumentNullException("sid");
            if (null == domainSid) throw new ArgumentNullException("domainSid");
            byte[] s = new byte[sid.BinaryLength];
            sid.GetBinaryForm(s, 0);
            this.binSid = s;
            // The domain is recorded only for SIDs outside an account domain, such as the
            // well-known SIDs built by GetWellKnownAccount. For account-domain SIDs the domain is
            // read from the SID itself, so domainSid is checked for null but not stored.
            if (null == sid.AccountDomainSid)
            {
                s = new byte[domainSid.BinaryLength];
                domainSid.GetBinaryForm(s, 0);
                this.binDomSid = s;
            }
            //construct hash code
            this.hashCode = sid.GetHashCode();
            // The domain hash is XORed in under the same condition that stores binDomSid, so two
            // instances that Equals treats as equal hash alike.
            if (null == sid.AccountDomainSid) this.hashCode ^= domainSid.GetHashCode();
        }
        /// <summary>
        /// Runs once before first use of the type and fills wkt with Authenticated Users and
        /// Everyone, both built with the null SID as their domain. GetWellKnownAccount translates
        /// names, so a failed translation here surfaces as a TypeInitializationException.
        /// </summary>
        static AccountData()
        {
            wkt = new Dictionary<WellKnownSidType, AccountData>();
            SecurityIdentifier dummyDomain = new SecurityIdentifier(WellKnownSidType.NullSid, null);
            wkt.Add(WellKnownSidType.AuthenticatedUserSid, GetWellKnownAccount(WellKnownSidType.AuthenticatedUserSid, dummyDomain));
            wkt.Add(WellKnownSidType.WorldSid, GetWellKnownAccount(WellKnownSidType.WorldSid, dummyDomain));
        }

        public SecurityIdentifier Sid { get { return new SecurityIdentifier(binSid, 0); } }

        public SecurityIdentifier DomainSid
        {
            get
            { 
                // No stored domain means the SID carries its own account domain, so the domain is
                // read from the SID.
                if (null == binDomSid)
                    return this.Sid.AccountDomainSid;
                return new SecurityIdentifier(binDomSid, 0);
            }
        }

        /// <summary>
        /// Copies the SID into unmanaged memory obtained from AllocHGlobal; the caller owns the
        /// block and must release it with Marshal.FreeHGlobal.
        /// </summary>
        internal IntPtr CopyBinarySid()
        {
            IntPtr p = Marshal.AllocHGlobal(binSid.Length);
            Marshal.Copy(binSid, 0, p, binSid.Length);
            return p;
        }

        /// <summary>
        /// Copies the SID into a caller-supplied buffer, throwing ArgumentException before any
        /// write when the buffer is smaller than the SID.
        /// </summary>
        internal void CopyBinarySid(IntPtr buffer, int bufferSize)
        {
            if (bufferSize < binSid.Length)
                throw new ArgumentException(bufferSize.ToString(), "p_2");
            Marshal.Copy(binSid, 0, buffer, binSid.Length);
        }

        /// <summary>
        /// Pins the SID array so native code can read it by address; the caller must Free the
        /// returned handle to unpin it.
        /// </summary>
        internal GCHandle PinBinarySid()
        { 
            return GCHandle.Alloc(this.binSid, GCHandleType.Pinned);
        }

        /// <summary>
        /// True when no domain SID was stored, that is, when the SID has its own account domain;
        /// Equals and the domain tests both branch on it.
        /// </summary>
        internal bool HasAccountDomain { get { return null == binDomSid; } }

        public string DownLevelLogonName { get { return dlln; } set { dlln = value; } }

        internal AccountType Type
        {
            get { return accountType; }
            set { accountType = value; }
        }

        internal ICollection<AccountData> MemberOfSet
        {
            // Returns a read-only snapshot, so Recurse and other callers can iterate it while
            // memberships change.
            get { return new List<AccountData>(memberof).AsReadOnly(); }
        }
        /// <summary>
        /// Adds a direct membership unless an equal account (same SID and, where stored, same
        /// domain) is already listed; duplicates are judged by Equals, not by reference.
        /// </summary>
        internal void PutMemberOf(AccountData gr)
        { 
            if(!memberof.Contains(gr))
                memberof.AddLast(gr);
        }
        /// <summary>
        /// Drops the first equal entry, if any, and appends gr, so the list ends up holding this
        /// exact instance at its tail instead of an older equal one.
        /// </summary>
        internal void ReplaceMemberOf(AccountData gr)
        { 
            memberof.Remove(gr);
            memberof.AddLast(gr);
        }
        
        internal AccountTable GetFullMemberOfSet(AccountTable cache, List<SecurityIdentifier> inclDomains)
        { 
            return GetFullMemberOfSet(cache, inclDomains, new SecurityIdentifier[0]);
        }
        /// <summary>
        /// Starts with the implicit groups from EveryoneAtTail, each swapped for the cache's
        /// instance when the cache has one and otherwise shallow-copied, then follows this
        /// account's own memberships. An account enters the result only if it passes the domain
        /// test, is not in skips and is not already present. The presence check runs before
        /// recursing, which also stops cycles. Skipped or filtered accounts are not expanded, so
        /// groups reachable only through them are left out.
        /// </summary>
        internal AccountTable GetFullMemberOfSet(AccountTable cache, ICollection<SecurityIdentifier> inclDomains, ICollection<SecurityIdentifier> skips)
        {
            AccountTable member_of_set = new AccountTable();
            foreach (AccountData curr in EveryoneAtTail())
            { 
                AccountData cur = cache.Get(curr);
                // The copy shares its memberships list with the wkt entry, because MemberwiseClone
                // copies references only.
                if (cur == null) cur = curr.ShallowCopy();
                // Domain test: accounts with their own account domain always pass; the others pass
                // only when their stored domain is in inclDomains.
                if (cur.HasAccountDomain || inclDomains.Contains(cur.DomainSid) )
                if (!skips.Contains(cur.Sid) && !member_of_set.Contains(cur))
                {
                    member_of_set.Put(cur);
                    cur.Recurse(cache, inclDomains, skips, member_of_set);
                }
            }
            Recurse(cache, inclDomains, skips, member_of_set);
            return member_of_set;
        }
        /// <summary>
        /// Picks implicit groups by this account's SID. Everyone yields nothing, Authenticated
        /// Users yields Everyone, and guest and service SIDs yield only Everyone. Any other SID,
        /// such as an ordinary domain user, yields Authenticated Users and then Everyone.
        /// </summary>
        IEnumerable<AccountData> EveryoneAtTail()
        {
            if (this.Sid.IsWellKnown(WellKnownSidType.WorldSid))
                yield break;
            if (this.Sid.IsWellKnown(WellKnownSidType.AuthenticatedUserSid)) { 
                yield return wkt[WellKnownSidType.WorldSid];
                yield break;
            }
            if (Sid.IsWellKnown(WellKnownSidType.AccountGuestSid)
                || Sid.IsWellKnown(WellKnownSidType.AccountDomainGuestsSid)
                || Sid.IsWellKnown(WellKnownSidType.BuiltinGuestsSid)
                || Sid.IsWellKnown(WellKnownSidType.NetworkServiceSid)
                || Sid.IsWellKnown(WellKnownSidType.LocalServiceSid)
                || Sid.IsWellKnown(WellKnownSidType.ServiceSid))
            {
                yield return wkt[WellKnownSidType.WorldSid];
                yield break;
            }
            yield return wkt[WellKnownSidType.AuthenticatedUserSid];
            yield return wkt[WellKnownSidType.WorldSid];
        }
        /// <summary>
        /// Depth-first walk over direct memberships using the same domain test, skip list and
        /// presence check as GetFullMemberOfSet; it follows the instances held in each memberships
        /// list as they are.
        /// </summary>
        void Recurse(AccountTable cache, ICollection<SecurityIdentifier> inclDomains, ICollection<SecurityIdentifier> skips, AccountTable member_of_set)
        {
            foreach (AccountData curr in MemberOfSet)
            {
                if (!curr.HasAccountDomain && !inclDomains.Contains(curr.DomainSid))
                    continue;
                AccountData cur = curr;
                if (!skips.Contains(cur.Sid) && !member_of_set.Contains(cur))
                {
                    member_of_set.Put(cur);
                    cur.Recurse(cache, inclDomains, skips, member_of_set);
                }
            }
        }
        public override int GetHashCode()
        {
            return hashCode; //cached at construction
        }
        /// <summary>
        /// Equal when both SIDs match byte-wise through NativeEqualSid and, if this instance stored
        /// a domain SID, the domain SIDs match as well. The same reference is equal at once, and
        /// anything that is not an AccountData is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            AccountData cmp = obj as AccountData;
            if (cmp != null)
                if (cmp == this) return true;
                else return  ServerAnalysis.ServerHelper.NativeEqualSid(cmp.binSid, this.binSid)
                      && ( HasAccountDomain || ServerAnalysis.ServerHelper.NativeEqualSid(cmp.binDomSid, this.binDomSid) );
            return false;
        }

        /// <summary>
        /// Holds the Authenticated Users and Everyone accounts, filled once by the static
        /// constructor and read by EveryoneAtTail.
        /// </summary>
        static Dictionary<WellKnownSidType, AccountData> wkt;
        public static AccountData GetWellKnownAccount(WellKnownSidType wkst, SecurityIdentifier accountDomain)
        {
            return GetWellKnownAccount_(wkst, accountDomain);
        }
        /// <summary>
        /// Builds the well-known SID without a domain, so accountDomain only becomes the stored
        /// domain of the AccountData. DownLevelLogonName is then filled through Translate to
        /// NTAccount, which throws if the SID cannot be mapped.
        /// </summary>
        static AccountData GetWellKnownAccount_(WellKnownSidType wkst, SecurityIdentifier accountDomain)
        {
            SecurityIdentifier sid = new SecurityIdentifier(wkst, null);
            AccountData wk_ad = new AccountData(sid, accountDomain);
            wk_ad.DownLevelLogonName = wk_ad.Sid.Translate( typeof(NTAccount) ).Value;
            return wk_ad;
        }
        /// <summary>
        /// MemberwiseClone copies field references, so the copy shares binSid, binDomSid and the
        /// memberships list with this instance, and PutMemberOf on either is seen by both.
        /// </summary>
        internal AccountData ShallowCopy()
        { 
            return this.MemberwiseClone() as AccountData;
        }

        /// <summary>
        /// Defaults to User, and the second check overrides that to Group for the listed well-known
        /// and literal SIDs. A SID in both lists, such as Anonymous, therefore ends up as Group,
        /// and a SID in neither stays User.
        /// </summary>
        public static AccountType GetDefaultPrincipalType( SecurityIdentifier sid )
        {
            AccountType result = AccountType.User;

            if (sid == new SecurityIdentifier("S-1-5-82") 
                || sid.IsWellKnown(WellKnownSidType.LocalSystemSid)
                || sid.IsWellKnown(WellKnownSidType.LocalServiceSid)
                || sid.IsWellKnown(WellKnownSidType.NetworkServiceSid)
                || sid.IsWellKnown(WellKnownSidType.AccountAdministratorSid)
                || sid.IsWellKnown(WellKnownSidType.AccountGuestSid)
                || sid.IsWellKnown(WellKnownSidType.AnonymousSid) )
                    result = AccountType.User;

            if (sid.IsWellKnown(WellKnownSidType.NullSid)
                || sid.IsWellKnown(WellKnownSidType.WorldSid)
                || sid.IsWellKnown(WellKnownSidType.LocalSid)
                || sid == new SecurityIdentifier("S-1-2-0")
                || sid.IsWellKnown(WellKnownSidType.CreatorOwnerSid)
                || sid.IsWellKnown(WellKnownSidType.CreatorGroupSid)
                || sid.IsWellKnown(WellKnownSidType.CreatorOwnerServerSid)
                || sid.IsWellKnown(WellKnownSidType.CreatorGroupServerSid)
                || sid == new SecurityIdentifier("S-1-3-4")
                || sid.IsWellKnown(WellKnownSidType.NTAuthoritySid)
                || sid.IsWellKnown(WellKnownSidType.DialupSid)
                || sid.IsWellKnown(WellKnownSidType.NetworkSid)
                || sid.IsWellKnown(WellKnownSidType.BatchSid)
                || sid.IsWellKnown(WellKnownSidType.InteractiveSid)
                || sid.IsWellKnown(WellKnownSidType.LogonIdsSid)
                || sid.IsWellKnown(WellKnownSidType.ServiceSid)
                || sid.IsWellKnown(WellKnownSidType.AnonymousSid)
                || sid.IsWellKnown(WellKnownSidType.ProxySid)
                || sid.IsWellKnown(WellKnownSidType.EnterpriseControllersSid)
                || sid.IsWellKnown(WellKnownSidType.SelfSid)
                || sid.IsWellKnown(WellKnownSidType.AuthenticatedUserSid)
                || sid.IsWellKnown(WellKnownSidType.RestrictedCodeSid)
                || sid.IsWellKnown(WellKnownSidType.TerminalServerSid)
                || sid.IsWellKnown(WellKnownSidType.RemoteLogonIdSid)
                || sid.IsWellKnown(WellKnownSidType.ThisOrganizationSid)
                || sid == new SecurityIdentifier("S-1-15-1-1")
                || sid == new SecurityIdentifier("S-1-15-3-1")
                || sid.IsWellKnown(WellKnownSidType.AccountDomainAdminsSid)
                || sid.IsWellKnown(WellKnownSidType.AccountDomainUsersSid)
                || sid.IsWellKnown(WellKnownSidType.AccountDomainGuestsSid)
                || sid.IsWellKnown(WellKnownSidType.AccountComputersSid)
                || sid.IsWellKnown(WellKnownSidType.AccountSchemaAdminsSid)
                || sid.IsWellKnown(WellKnownSidType.AccountEnterpriseAdminsSid)
                || sid.IsWellKnown(WellKnownSidType.AccountRasAndIasServersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinUsersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinGuestsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinGuestsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinPowerUsersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinAccountOperatorsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinSystemOperatorsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinPrintOperatorsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinBackupOperatorsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinReplicatorSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinPreWindows2000CompatibleAccessSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinRemoteDesktopUsersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinNetworkConfigurationOperatorsSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinIncomingForestTrustBuildersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinPerformanceMonitoringUsersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinPerformanceLoggingUsersSid)
                || sid.IsWellKnown(WellKnownSidType.BuiltinAuthorizationAccessSid)
                || sid.IsWellKnown(WellKnownSidType.TerminalServerSid)
                || sid.IsWellKnown(WellKnownSidType.DigestAuthenticationSid)
                || sid.IsWellKnown(WellKnownSidType.LocalSid)
                || sid.IsWellKnown(WellKnownSidType.OtherOrganizationSid))
                    result = AccountType.Group;

            return result;
        }
    }
}
