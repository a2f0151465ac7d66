/*
 * Caches, per server and per user, the user's expanded group membership and, optionally, an Authz
 * client context built for access checks. GetFullMembership and GetContext both route through
 * GetPerUserData. The first request for a server records which domain SIDs to refresh, and the
 * first request for a user on that server computes and stores the entry; later requests return the
 * cached entry unchanged. One Authz resource manager is created lazily and shared by every
 * context. FreeContexts releases the cached contexts, and Dispose frees the resource manager and
 * then the contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSCRLib.UFunctions;
using FSCRLib.ComputerBrowser32;
using FSCRLib.ServerAnalysis;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Principal;
using FSCRLib.StaticReports.AuthzWrapper;

namespace FSCRLib.StaticReports
{
    class ContextKeeper : IDisposable
    {
        /// <summary>
        /// Cache entry for one user; authzContext stays IntPtr.Zero when contexts are disabled or
        /// creation failed.
        /// </summary>
        private sealed class PerGroupAndUserData
        {
            public AccountTable refreshedMembership = new AccountTable();
            public IntPtr authzContext = IntPtr.Zero;
        }

        private bool m_createAuthzContexts;
        /// <summary>
        /// When false, the membership table is cleared right after the context is built, so
        /// GetFullMembership then returns an empty table.
        /// </summary>
        private bool m_keepMembership;

        /// <summary>
        /// Manual builds a context that skips token groups and adds the computed membership itself;
        /// S4u uses default flags so Authz resolves the groups from the SID.
        /// </summary>
        public enum InitMode
        {
            Manual = 0,
            S4u = 1,
        }
        private InitMode m_initMode;

        private IntPtr m_authzResourceManager = IntPtr.Zero;

        public ContextKeeper(bool createAuthzContexts, bool keepMembership, InitMode initMode)
        {
            this.m_createAuthzContexts = createAuthzContexts;
            this.m_keepMembership = keepMembership;
            this.m_initMode = initMode;
        }

        /// <summary>
        /// The outer key is the server and the inner key the user; an entry is added once and is
        /// only removed when FreeContexts clears everything.
        /// </summary>
        private Dictionary<BaseNode, Dictionary<AccountData, PerGroupAndUserData>> m_AllData = new Dictionary<BaseNode, Dictionary<AccountData, PerGroupAndUserData>>();

        /// <summary>
        /// Domain SIDs per server that are passed to GetFullMemberOfSet: always the account domain,
        /// plus the primary domain when the server has one.
        /// </summary>
        private Dictionary<BaseNode, List<SecurityIdentifier>> m_DomainsToRefresh = new Dictionary<BaseNode, List<SecurityIdentifier>>();

        public AccountTable GetFullMembership(BaseNode server, AccountTable groupsInDeal, AccountData user)
        {
            return this.GetPerUserData(server, groupsInDeal, user).refreshedMembership;
        }

        public IntPtr GetContext(BaseNode server, AccountTable groupsInDeal, AccountData user)
        {
            return GetPerUserData(server, groupsInDeal, user).authzContext;
        }


        /// <summary>
        /// The entry is cached on first use, so a later call with different groupsInDeal for the
        /// same server and user gets the earlier result.
        /// </summary>
        private PerGroupAndUserData GetPerUserData(BaseNode server, AccountTable groupsInDeal, AccountData user)
        {
            if (!m_AllData.ContainsKey(server))
            {
                m_AllData[server] = new Dictionary<AccountData, PerGroupAndUserData>();
                List<SecurityIdentifier> domains = new List<SecurityIdentifier>();
                domains.Add(server.ServerData.AccountDomainSid);
                if (server.ServerData.PrimaryDomainSid != null)
                {
                    domains.Add(server.ServerData.PrimaryDomainSid);
                }
                m_DomainsToRefresh.Add(server,domains);
            }
            if (!m_AllData[server].ContainsKey(user))
            {
                m_AllData[server][user] = new PerGroupAndUserData();
                AccountTable refreshedMembership = user.GetFullMemberOfSet(groupsInDeal, m_DomainsToRefresh[server]);
                this.m_AllData[server][user].refreshedMembership = refreshedMembership;
                
                if (m_createAuthzContexts)
                {
                    try
                    {
                        // Starting from zero means an exception in either branch leaves the entry
                        // without a context.
                        this.m_AllData[server][user].authzContext = IntPtr.Zero;

                        if (m_initMode == InitMode.Manual)
                        {
                            this.m_AllData[server][user].authzContext = InitAuthzContextManually(user, refreshedMembership);
                        }

                        if (m_initMode == InitMode.S4u)
                        {
                            this.m_AllData[server][user].authzContext = InitAuthzContextFromS4UUser(user);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are only traced; the user keeps a cached entry, and GetContext
                        // returns IntPtr.Zero for it.
                        Tracer.TraceFormatInfo("{0}", ex);
                    }
                }
                if (m_keepMembership == false)
                {
                    // This runs after context creation because the Manual path needs the full
                    // membership to add the group SIDs.
                    m_AllData[server][user].refreshedMembership.Clear();
                }
            }
            return this.m_AllData[server][user];
        }

        /// <summary>
        /// Builds a context for the user's SID alone, skipping token groups, then derives a second
        /// context that adds every membership SID as an enabled group. The first context is freed,
        /// and the second is returned and owned by the caller.
        /// </summary>
        private IntPtr InitAuthzContextManually(AccountData user, AccountTable refreshedMembership)
        {
            this.CreateAuthzResMgrIfNecessary();
            IntPtr pointerToBufferHolder = IntPtr.Zero;
            IntPtr authzNewUserContext;
            try
            {
                IntPtr pointerCopiedSid = user.CopyBinarySid();
                pointerToBufferHolder = pointerCopiedSid;

                LargeInteger expirationTime = new LargeInteger();
                if (!NativeMethods.AuthzInitializeContextFromSid(AuthzContextInitFlags.SkipTokenGroups, pointerToBufferHolder, this.m_authzResourceManager, ref expirationTime, new Luid(), IntPtr.Zero, out var authzUserContext))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Each group SID is copied into its own HGlobal block, which the finally below
                // frees whether or not the call succeeds.
                List<SID_AND_ATTRIBUTES> sidAndAttributesArr = new List<SID_AND_ATTRIBUTES>();
                foreach (AccountData ea in refreshedMembership.Keys)
                {
                    SID_AND_ATTRIBUTES sid = new SID_AND_ATTRIBUTES();

                    byte[] sidBin = new byte[ea.Sid.BinaryLength];
                    ea.Sid.GetBinaryForm(sidBin, 0);

                    sid.Sid = Marshal.AllocHGlobal(sidBin.Length);

                    Marshal.Copy(sidBin, 0, sid.Sid, sidBin.Length);

                    sid.Attributes = SidAttributes.SeGroupEnabled;

                    sidAndAttributesArr.Add(sid);
                }

                SID_AND_ATTRIBUTES[] pSids = sidAndAttributesArr.ToArray();
                try
                {
                    // The same array is passed again as restricted SIDs with a count of 0, so no
                    // restricting SIDs are added.
                    if (!NativeMethods.AuthzAddSidsToContext(authzUserContext, pSids, refreshedMembership.Count, pSids, 0, out authzNewUserContext))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                finally
                {
                    foreach (SID_AND_ATTRIBUTES sid_and_Attrib in sidAndAttributesArr)
                    {
                        Marshal.FreeHGlobal(sid_and_Attrib.Sid);
                    }
                }
                NativeMethods.AuthzFreeContext(authzUserContext);
            }
            finally
            {
                // The copied user SID is freed on every path, including when either Authz call
                // throws.
                if (pointerToBufferHolder != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pointerToBufferHolder);
                }
            }
            return authzNewUserContext;
        }

        /// <summary>
        /// Returns the context built directly from the user's SID with default flags. The SID bytes
        /// are copied into an unmanaged buffer that the finally releases.
        /// </summary>
        private IntPtr InitAuthzContextFromS4UUser(AccountData user)
        {
            CreateAuthzResMgrIfNecessary();
            IntPtr sidBuffer = Marshal.AllocHGlobal(32767);
            try
            {
                byte[] sidBin =new byte[user.Sid.BinaryLength];

                user.Sid.GetBinaryForm(sidBin, 0);

                Marshal.Copy(sidBin, 0, sidBuffer, sidBin.Length);

                LargeInteger expirationTime = new LargeInteger();
                if (!NativeMethods.AuthzInitializeContextFromSid(AuthzContextInitFlags.Default, sidBuffer, this.m_authzResourceManager, ref expirationTime, new Luid(), IntPtr.Zero, out var authzUserContext))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return authzUserContext;
            }
            finally
            {
                Marshal.FreeHGlobal(sidBuffer);
            }
        }

        /// <summary>
        /// Creates the shared resource manager at most once, with no callbacks and no name; later
        /// calls return immediately.
        /// </summary>
        private void CreateAuthzResMgrIfNecessary()
        {
            if (this.m_authzResourceManager != IntPtr.Zero)
                return;

            AuthzInitializeResourceManagerFlags initFlags = AuthzInitializeResourceManagerFlags.AUTHZ_NO_ALLOC_STRINGS;
            IntPtr pfnAccessCheck = IntPtr.Zero;
            IntPtr pfnComputeDynamicGroups = IntPtr.Zero;
            IntPtr pfnFreeDynamicGroups = IntPtr.Zero;
            string szResourceManagerName = null;

            if (!NativeMethods.AuthzInitializeResourceManager(initFlags, pfnAccessCheck, pfnComputeDynamicGroups, pfnFreeDynamicGroups, szResourceManagerName, out this.m_authzResourceManager))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Frees each cached context and empties the cache, so later GetPerUserData calls rebuild
        /// the entries; the resource manager is kept.
        /// </summary>
        public void FreeContexts()
        {
            if (m_createAuthzContexts)
            {
                foreach (BaseNode server in m_AllData.Keys)
                {
                    foreach (AccountData user in m_AllData[server].Keys)
                    {
                        NativeMethods.AuthzFreeContext(m_AllData[server][user].authzContext);
                    }
                    m_AllData[server].Clear();
                }
            }
            m_AllData.Clear();
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_authzResourceManager != IntPtr.Zero)
                {
                    NativeMethods.AuthzFreeResourceManager(m_authzResourceManager);
                }
                FreeContexts();
            }
        }
    }
}
