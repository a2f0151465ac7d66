/*
 * Links accounts already held in a DnToAccountMapper to their groups by searching one domain over
 * LDAP. EnumerateDomainData probes the server, then runs three searches in turn on one reused
 * searcher: groups, then the ObjectClass filter, then users. Each result goes to EnumerateSpecial,
 * which reads memberOf and primary group values and links the account to groups found in the
 * mapper. An optional last pass walks the Organization filter results and reads each group's
 * member list in ranges through EnumerateMemberDns, linking members from the group side. Accounts
 * or groups missing from the mapper are only traced; this class never adds any.
 */
namespace FSCRLib.StaticReports.AdUsers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices.ActiveDirectory;
    using System.Text;
    using FSCRLib.ServerAnalysis;
    using FSCRLib.ServerSessions;

    class DomainSearcher
    {
        /// <summary>
        /// Supplies every AccountData touched here, by DN or SID; it must be filled before
        /// EnumerateDomainData runs.
        /// </summary>
        DnToAccountMapper _accountData;

        internal DomainSearcher(DnToAccountMapper accountData)
        {
            _accountData = accountData;
        }

        /// <summary>
        /// A failed probe adds one Warning to serverErrorListener and returns. Each later pass has
        /// its own catch, so a failure in one pass is reported with the server name and the next
        /// pass still runs.
        /// </summary>
        internal void EnumerateDomainData(string domainName, bool enumerateMembership, IServerErrorListener serverErrorListener)
        {
            using (SdsSearcher searcher = new SdsSearcher(domainName))
            {
                // Pages of 1000 results are requested. The same searcher and settings serve every
                // pass below.
                searcher.PageSize = 1000;
                // The group and ObjectClass passes need only DN and memberOf; primaryGroupId is
                // added just for the user pass.
                searcher.PropertiesToLoad.AddRange(new String[] { Utility.LdapSearchPropertique.DistinguishedName, Utility.LdapSearchPropertique.MemberOf }); 
                try
                {
                    // If Probe throws, no search pass runs at all.
                    searcher.Probe();
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.DomainUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, searcher.LdapServer, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, searcher.LdapServer, ex.Message)));
                    return;
                }

                try
                {
                    // Each pass changes only Filter and, where needed, PropertiesToLoad. Links are
                    // made per result, so a pass that throws partway keeps the links already made
                    // for earlier results.
                    searcher.Filter = Utility.LdapSearchFilter.Groups; 
                    this.EnumerateSpecial(searcher);
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.DomainUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, searcher.LdapServer, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, searcher.LdapServer, ex.Message)));
                }

                try
                {
                    searcher.Filter = Utility.LdapSearchFilter.ObjectClass; 
                    this.EnumerateSpecial(searcher);
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.DomainUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, searcher.LdapServer, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, searcher.LdapServer, ex.Message)));
                }
                try
                {
                    searcher.Filter = Utility.LdapSearchFilter.Users; 
                    // Cleared before re-adding, so the list holds exactly these three names rather
                    // than repeating the first two.
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.AddRange(new String[] { Utility.LdapSearchPropertique.DistinguishedName, Utility.LdapSearchPropertique.MemberOf, Utility.LdapSearchPropertique.PrimaryGroupId }); 
                    this.EnumerateSpecial(searcher);
                }
                catch (Exception ex)
                {
                    String errMessage = Properties.Resources.DomainUsersAndGroupsEnumError;
                    Tracer.TraceFormatInfo(errMessage, searcher.LdapServer, ex);
                    serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, searcher.LdapServer, ex.Message)));
                }

                if (enumerateMembership)
                {
                    // Only the DN is read here, because members are fetched separately through
                    // groupMemberReader.
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.AddRange(new String[] { Utility.LdapSearchPropertique.DistinguishedName }); 


                    try
                    {
                        searcher.Filter = Utility.LdapSearchFilter.Organization; 
                        // A second searcher is used because EnumerateMemberDns rewrites Filter and
                        // PropertiesToLoad, and this keeps them untouched on searcher while its
                        // FindAll results are still being enumerated.
                        using (SdsSearcher groupMemberReader = new SdsSearcher(domainName))
                        {
                            foreach (Object item in searcher.FindAll()) 
                            {
                                String domainGroupDn;
                                domainGroupDn = ServerHelper.GetDNProperty(ServerHelper.GetAttributes(item));
                                AccountData domainGroup = _accountData.GetAccountByDn(domainGroupDn);

                                // An object from this search that was never registered is traced
                                // and skipped, and its members are not read.
                                if (domainGroup == null)
                                {
                                    Tracer.TraceFormatInfo("ActiveDirectoryUser.ReadDomainForeignSecurityPrincipalData: Cannot find account for {0}", domainGroupDn);
                                    continue;
                                }

                                // Links are made from the group side here: each member DN found in
                                // the mapper gets PutMemberOf with this group, alongside the
                                // memberOf-based links from EnumerateSpecial.
                                foreach (string memberDn in EnumerateMemberDns(groupMemberReader, domainGroupDn))
                                {
                                    AccountData member = _accountData.GetAccountByDn(memberDn);
                                    if (member != null)
                                        member.PutMemberOf(domainGroup);
                                    else
                                        Tracer.TraceFormatInfo("ActiveDirectoryUser.ReadDomainForeignSecurityPrincipalData: Cannot find member account for user {0}, group {1}, group sid {2}", memberDn, domainGroup.DownLevelLogonName, domainGroup.Sid);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        String errMessage = Properties.Resources.DomainUsersAndGroupsEnumError;
                        Tracer.TraceFormatInfo(errMessage, searcher.LdapServer, ex);
                        serverErrorListener.Add(new Error(SeverityLevel.Warning, serverErrorListener.ServerName, String.Format(errMessage, searcher.LdapServer, ex.Message)));
                    }
                }
            }
        }

        /// <summary>
        /// Uses whatever Filter and PropertiesToLoad the caller set. For each result it finds the
        /// account by DN, links it to every memberOf DN present in the mapper, and then applies
        /// primary group values, which exist only when the user pass loaded them.
        /// </summary>
        private void EnumerateSpecial(SdsSearcher searcher)
        {
            foreach (Object item in searcher.FindAll())
            {
                IDictionary fieldTable = ServerHelper.GetAttributes(item); 
                ServerHelper.GetSamAccountProperty(fieldTable);  
                String originDomainDN = ServerHelper.GetDNProperty(fieldTable); 
                
                AccountData account = _accountData.GetAccountByDn(originDomainDN);
                // An unregistered result is traced and adds nothing, and the loop moves on to the
                // next result.
                if (account == null)
                {
                    Tracer.TraceFormatInfo("ActiveDirectoryUser.EnumerateGroupMember: For distinguished name {0}, the AccountData object is null", originDomainDN);
                }
                else
                {
                    List<String> groups = new List<string>();
                    groups.AddRange(ServerHelper.GetPropertyValues<String>(fieldTable, Utility.LdapSearchPropertique.MemberOf)); 
                    foreach (string group in groups)
                    {
                        AccountData groupData = _accountData.GetAccountByDn(group);
                        if (groupData != null)
                        {
                            account.PutMemberOf(groupData);
                        }
                        else
                        {
                            Tracer.TraceFormatInfo(TraceLevel.Level50, "ActiveDirectoryUser.EnumerateGroupMember: Can't find Account Data item for group/users with DN '{0}' ,  {1}  ,  {2} ", group, account.DownLevelLogonName, account.Sid);
                        }
                    }
                    // The primary group comes as a number, not a DN, so the account SID and the
                    // parsed value go through SetRidToSid to get a group SID. A group SID missing
                    // from the mapper leaves the account unchanged. Int32.Parse throws on a
                    // non-numeric value, which ends the current pass in the caller's catch.
                    foreach (String primaryGroupId in ServerHelper.GetPropertyValues<String>(fieldTable, Utility.LdapSearchPropertique.PrimaryGroupId)) 
                    {
                        System.Security.Principal.SecurityIdentifier groupSid = ServerHelper.SetRidToSid(account.Sid, Int32.Parse(primaryGroupId));  
                        AccountData groupData;
                        if (_accountData.TryGetAccountBySid(groupSid, out groupData))
                        {
                            account.ReplaceMemberOf(groupData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches for the one group with this DN and requests one range of its member values per
        /// round, collecting them in order. The list is returned once a reply carries the
        /// end-flagged name or neither name.
        /// </summary>
        private static IEnumerable<String> EnumerateMemberDns(SdsSearcher searcher, string dn)
        {
            List<string> dns = new List<string>();
            // Width of each member range, used only in the property names and separate from the
            // searcher's result PageSize.
            Int32 pageSize = 500; 

            searcher.PageSize = 1000; 

            // The DN is escaped first, so characters such as parentheses in it cannot change the
            // structure of the filter.
            searcher.Filter = String.Format(Utility.LdapSearchFilter.GroupByDn, escape_ldap_filter(dn)); 

            Int32 i = 0;
            while (true)
            {
                searcher.PropertiesToLoad.Clear();
                // Round i builds names from the Member format with offsets pageSize*i and
                // pageSize*(i+1), e.g. 0 and 500 in round 0, then 500 and 1000 in round 1. mem2
                // uses the same start with MemberReportEndFlag as its end.
                String mem1 = String.Format(Utility.LdapSearchFilter.Member, (pageSize * i), (pageSize * (i + 1))); 
                String mem2 = String.Format(Utility.LdapSearchFilter.Member, (pageSize * i), Utility.LdapSearchPropertique.MemberReportEndFlag); 
                // Only mem1 is requested; mem2 is checked for in the reply, never requested.
                searcher.PropertiesToLoad.AddRange(new string[] { mem1 });

                IDictionary attr = ServerHelper.GetAttributes(searcher.FindOne()); 

                // If the reply has neither name, no values remain at this offset. A group with no
                // members therefore ends in round 0 with an empty list.
                if (!attr.Contains(mem1) && !attr.Contains(mem2))
                {
                    break;
                }
                if (attr.Contains(mem1))
                {
                    dns.AddRange(ServerHelper.GetPropertyValues<String>(attr, mem1));
                }
                else if (attr.Contains(mem2))
                {
                    dns.AddRange(ServerHelper.GetPropertyValues<String>(attr, mem2)); 
                }
                // A reply under mem2 is treated as the final chunk, so the loop stops after adding
                // it instead of asking for another range.
                if (attr.Contains(mem2))
                {
                    break;
                }
                i++;
            }
            return dns;
        }

        /// <summary>
        /// Replaces each of *, ~, (, ), backslash and NUL with a backslash and its two-digit
        /// uppercase hex code, and copies other characters unchanged; e.g. CN=a(b) becomes
        /// CN=a\28b\29.
        /// </summary>
        private static string escape_ldap_filter(string filter)
        {
            StringBuilder builder = new StringBuilder();
            string text1 = "*~()" + @"\" + "\0";
            foreach (char ch in filter.ToCharArray())
            {
                if (text1.Contains(ch.ToString()))
                {
                    builder.AppendFormat(@"\{0:X2}", (int)ch);
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }
    }
}
