/*
 * Fills the DN-to-account mapper, the domain DN-to-SID map and the DN-to-memberOf table from one
 * LDAP server. That server is either a forest's global catalog on port 3268 or a domain controller
 * on port 389. Both entry points reach one worker, which probes the server, records each top-level
 * object's DN and SID as a domain, and then runs group, ObjectClass and user searches on a single
 * reused searcher. Each result becomes a new AccountData, with a type from a
 * SidToAccountTypeMapper and a logon name from SidResolver. It is then added to the shared tables,
 * and users get their primary group applied from groups added earlier.
 */
namespace FSCRLib.StaticReports.AdUsers
{
	using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Security.Principal;
    using FSCRLib.ServerAnalysis;
    using FSCRLib.ServerSessions;

	internal class GlobalCatalogSearcher
	{
        /// <summary>
        /// Receives every account created here, keyed by DN; it is also searched by SID to find
        /// primary groups.
        /// </summary>
        DnToAccountMapper _accountData;
        /// <summary>
        /// Filled by the top-level pass and read when an account SID has no domain part.
        /// </summary>
        DomainDnToSidMap _domSid;
        /// <summary>
        /// Stores each account's memberOf DNs as read, whether or not those groups are known.
        /// </summary>
        AccountDnTable _dnList;

		public GlobalCatalogSearcher(DnToAccountMapper accountData, DomainDnToSidMap domSid, AccountDnTable dnList)
		{
			_accountData = accountData;
            _domSid = domSid;
            _dnList = dnList;
		}

        /// <summary>
        /// Finds the forest's global catalog and searches it on the catalog port. If the forest or
        /// catalog cannot be found, one warning naming the forest is reported and nothing is
        /// enumerated.
        /// </summary>
        public void EnumerateGcData(String forestName, IServerErrorListener serverErrorListener)
        {
           String domainName = null;
            try
            {
                using (Forest forest = Forest.GetForest(new DirectoryContext(DirectoryContextType.Forest, forestName)))
                using (GlobalCatalog gc = forest.FindGlobalCatalog())
                    domainName = gc.Name;
                Tracer.TraceFormatInfo("ActiveDirectoryUser.EnumerateGcData: GC '{0}' for domain '{1}'", domainName, forestName);
            }
            catch (Exception ex)
            {
                String errMessage = Properties.Resources.UniversalSecurityGroupsEnumError;
                Tracer.TraceFormatInfo(errMessage, forestName, ex);
                serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, forestName, ex.Message)));
                return;
            }
            this.EnumerateGroupsUsers(domainName, 3268, serverErrorListener);
        }
        /// <summary>
        /// Runs the same enumeration against the named domain on the plain LDAP port, with no
        /// forest lookup.
        /// </summary>
        public void EnumerateDcData(String domainName, IServerErrorListener serverErrorListener)
        {
            this.EnumerateGroupsUsers(domainName, 389, serverErrorListener);
        }

        private void EnumerateGroupsUsers(String domainName, int port, IServerErrorListener serverErrorListener)
        {
            SidResolver sidResolver = new SidResolver(new String[] { domainName, null });

            using (SdsSearcher searcher = new SdsSearcher(domainName, port))
            {
                try
                {
                    // If Probe throws, one warning is reported and no pass runs.
                    searcher.Probe();
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.UniversalSecurityGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, searcher.LdapServer, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, searcher.LdapServer, ex.Message)));
                    return;
                }
                searcher.PageSize = 1000;

                // This pass has to finish before the account passes, because an account whose SID
                // has no domain part is placed by looking up its DN in _domSid. It sits outside
                // the per-pass try blocks, so an error here leaves the method.
                searcher.Filter = Utility.LdapSearchFilter.TopLevelObject;
                searcher.PropertiesToLoad.AddRange(new String[] { 
                    Utility.LdapSearchPropertique.ObjectSID, 
                    Utility.LdapSearchPropertique.DistinguishedName}); 

                foreach (Object item in searcher.FindAll())
                {
                    IDictionary fieldTable = ServerHelper.GetAttributes(item);
                    String domainDn = ServerHelper.GetDNProperty(fieldTable);
                    SecurityIdentifier sid = ServerHelper.GetObjectSidProperty(fieldTable);
                    _domSid.AddDomain(domainDn, sid);
                }

                // Cleared so the list holds exactly these four names.
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.AddRange(new String[] { 
                    Utility.LdapSearchPropertique.ObjectSID, 
                    Utility.LdapSearchPropertique.ObjectClass,
                    Utility.LdapSearchPropertique.DistinguishedName, 
                    Utility.LdapSearchPropertique.MemberOf }); 



                
                try
                {
                    // Groups are added before users, so that the user pass can find primary groups
                    // by SID in _accountData.
                    searcher.Filter = Utility.LdapSearchFilter.Group;
                    EnumerateGroupsUsers(searcher, sidResolver, new SidToAccountTypeMapper(false, AccountType.Group));
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.UniversalSecurityGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, domainName, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, domainName, ex.Message)));
                }


                try
                {
                    searcher.Filter = Utility.LdapSearchFilter.ObjectClass;
                    // This pass keeps built-in accounts and takes each account's type from its SID
                    // instead of a fixed type.
                    EnumerateGroupsUsers(searcher, sidResolver, new SidToAccountTypeMapper(true));
                }
                catch (Exception ex)
                {
                    String errMessage =  Properties.Resources.UniversalSecurityGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, domainName, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, domainName, ex.Message)));
                }

                try
                {
                    searcher.Filter = Utility.LdapSearchFilter.Users;
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.AddRange(new String[] { 
                        Utility.LdapSearchPropertique.ObjectSID, 
                        Utility.LdapSearchPropertique.ObjectClass,
                        Utility.LdapSearchPropertique.DistinguishedName, 
                        Utility.LdapSearchPropertique.MemberOf, 
                        Utility.LdapSearchPropertique.PrimaryGroupId }); 

                    EnumerateGroupsUsers(searcher, sidResolver, new SidToAccountTypeMapper(false, AccountType.User));
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.UniversalSecurityGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, domainName, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, domainName, ex.Message)));
                }
            }
        }
        /// <summary>
        /// Uses the caller's Filter and PropertiesToLoad. Each result that can be given a domain
        /// SID becomes a new AccountData, registered in both _accountData and _dnList.
        /// </summary>
        private void EnumerateGroupsUsers(SdsSearcher searcher, SidResolver sidResolver, ISidToAccountTypeMapper map)
        {
            foreach (Object searcherEntry in searcher.FindAll())
            {
                IDictionary fieldTable = ServerHelper.GetAttributes(searcherEntry);
                String samAccountName = ServerHelper.GetSamAccountProperty(fieldTable); 
                String dn = ServerHelper.GetDNProperty(fieldTable);
                SecurityIdentifier sid = ServerHelper.GetObjectSidProperty(fieldTable); 
                SecurityIdentifier domainSid = sid.AccountDomainSid;
                // A SID with no account-domain part gets the null SID as its domain when built-ins
                // are included. Otherwise its domain is looked up by DN in _domSid, and a result
                // found in neither way is traced and skipped.
                if (domainSid == null)
                {
                    if (map.IncludeBuiltInAccounts)
                    {
                        domainSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
                    }
                    else if (!_domSid.TryGetDomainSidByDn(dn, out domainSid))
                    {
                        Tracer.TraceFormatInfo("ActiveDirectoryUser.EnumerateGroupsUsers: Failed resolving domain for {0}", dn);
                        continue;
                    }
                }
                   
                AccountData account = new AccountData(sid, domainSid);
                account.Type = map.GetAccountType(sid);

                account.DownLevelLogonName = sid.Value;
                String domainLogonName;
                if (sid.AccountDomainSid == null)
                {
                    if (sidResolver.ResolveSid(sid, out domainLogonName))
                        account.DownLevelLogonName = domainLogonName;
                }
                else if (!map.IncludeBuiltInAccounts && sidResolver.ResolveSid(sid.AccountDomainSid, out domainLogonName))
                {
                    account.DownLevelLogonName = String.Format(@"{0}\{1}", domainLogonName, samAccountName);
                }

                _accountData.Add(dn, account, !map.IncludeBuiltInAccounts);
                List<String> memberList = new List<String>();
                memberList.AddRange(ServerHelper.GetPropertyValues<String>(fieldTable, Utility.LdapSearchPropertique.MemberOf));
                // memberOf values are stored raw here, without checking them against the mapper.
                _dnList.AddDn(dn, memberList);

                // Only the user pass loads this property, so in the other passes this loop has
                // nothing to iterate. A group SID not yet in the mapper leaves the account
                // unchanged.
                foreach (String primaryGroupId in ServerHelper.GetPropertyValues<String>(fieldTable, Utility.LdapSearchPropertique.PrimaryGroupId))
                {
                    SecurityIdentifier groupSid = ServerHelper.SetRidToSid(account.Sid, Int32.Parse(primaryGroupId));
                    AccountData groupData;
                    if (_accountData.TryGetAccountBySid(groupSid, out groupData))
                    {
                        account.ReplaceMemberOf(groupData);
                    }
                }
            }
        }

        /// <summary>
        /// Decides the account type for one pass. The two-argument constructor fixes one type for
        /// every SID, while the one-argument constructor defers to
        /// AccountData.GetDefaultPrincipalType. Both carry the built-in flag the worker reads.
        /// </summary>
        private sealed class SidToAccountTypeMapper : ISidToAccountTypeMapper
		{
            private AccountType _type;
            private bool _applyTypeMapping;
			private bool _includeBuiltInAccounts;
			public SidToAccountTypeMapper(bool includeBuiltInAccounts, AccountType type)
			{
				_includeBuiltInAccounts = includeBuiltInAccounts;
                _type = type;
                _applyTypeMapping = true;
            }
            public SidToAccountTypeMapper(bool includeBuiltInAccounts)
			{
				_includeBuiltInAccounts = includeBuiltInAccounts;
                _applyTypeMapping = false;
			}

			public AccountType GetAccountType(SecurityIdentifier sid)
			{
                if (_applyTypeMapping)
                    return _type;
                else
                    return AccountData.GetDefaultPrincipalType(sid);
			}

			public bool IncludeBuiltInAccounts
			{
				get
				{
					return _includeBuiltInAccounts;
				}
			}
		}

		/// <summary>
		/// The worker uses this to pick each account's type and to decide whether SIDs without a
		/// domain part are kept.
		/// </summary>
		interface ISidToAccountTypeMapper
		{
			AccountType GetAccountType(SecurityIdentifier sid);
			bool IncludeBuiltInAccounts { get; }
		}
	}
}
