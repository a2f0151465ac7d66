/*
 * Builds one shared AccountTable of Active Directory and local accounts for a set of server nodes.
 * CollectAccounts handles each node once. If the node's domain is known, it walks that domain, its
 * forest, the forests it trusts and the domains inside them, sending global catalog work to
 * GlobalCatalogSearcher and per-domain work to DomainSearcher. Both searchers fill the shared
 * dnMapper, and AssignMemberOf then copies every mapped account into the table and links group
 * memberships. Local accounts are read straight into the table afterwards, and case-insensitive
 * name sets stop servers, forests and domains being visited twice across calls.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.AuditCore.Common;
using FSCRLib.StaticReports.AdUsers;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.TaskInfo;
using FSCRLib.Impl;
using FSCRLib.ServerSessions;
using System.Collections;

namespace FSCRLib.StaticReports
{
	internal class UsersCollector
	{
		private readonly AdUsersCollector usersCollector = new AdUsersCollector();
		private readonly AccountTable accountTable = new AccountTable();
		/// <summary>
		/// Nodes already processed, compared with NodeComparer3; a node seen before makes
		/// CollectAccounts0 return at once.
		/// </summary>
		private readonly HashSet20<BaseNode> collectedServers = new HashSet20<BaseNode>(new NodeComparer3());
		/// <summary>
		/// Forest names whose global catalog has already been enumerated: the root forest of each
		/// visited domain and every forest it trusts.
		/// </summary>
		private readonly HashSet20<string> collectedDomains = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Domains already handed to DomainSearcher without groups, so a domain reached through
		/// several forests or trusts is enumerated once.
		/// </summary>
		private readonly HashSet20<string> collectedTrustedDomainDns = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Domains for which CollectDomainUsersAndGroups has run; a name is added before any
		/// lookup, so a domain that fails is not tried again for later nodes.
		/// </summary>
		private readonly HashSet20<string> collectedDomainDns = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Shared by both searchers and read by AssignMemberOf, which resolves DNs to accounts
		/// through it.
		/// </summary>
		DnToAccountMapper dnMapper = new DnToAccountMapper();
		DomainDnToSidMap domainMap = new DomainDnToSidMap();
		/// <summary>
		/// Filled by the global catalog searcher; maps an account DN to the DNs of the groups it
		/// belongs to.
		/// </summary>
		AccountDnTable groupMemberOfTable = new AccountDnTable();
		GlobalCatalogSearcher globalCatalogSearcher;
		DomainSearcher domainSearcher;
		INodeServerTypeProvider serverTypesProvider;

		internal UsersCollector(INodeServerTypeProvider serverTypes)
		{
			this.serverTypesProvider = serverTypes;
			globalCatalogSearcher = new GlobalCatalogSearcher(dnMapper, domainMap, groupMemberOfTable);
			domainSearcher = new DomainSearcher(dnMapper);
		}

		public AccountTable AccountTable
		{
			get
			{
				return accountTable;
			}
		}
		
		/// <summary>
		/// The lock on accountTable serializes calls, because the sets, mappers and searchers used
		/// by CollectAccounts0 are shared across every call.
		/// </summary>
		internal void CollectAccounts(BaseNode node, IErrorListener errorLog)
		{
			lock(accountTable) 
			{
				CollectAccounts0(node, errorLog);
			}
		}

		/// <summary>
		/// Enumerates accounts reachable from one domain in a fixed order: global catalogs of the
		/// root forest and trusted forests, then this domain with groups, then the other domains of
		/// those forests and the externally trusted domains without groups.
		/// </summary>
		private void CollectDomainUsersAndGroups(string domainDnsName, IServerErrorListener errorLog)
		{
			if(collectedDomainDns.Contains(domainDnsName))
			{
				return;
			}

			collectedDomainDns.Put(domainDnsName);

			Domain domain = null;
			Forest forest = null;
			string rootName = null;
			ICollection<string> trustedDomains = new List<string>();
			ICollection<string> trustedForests = new List<string>();

			DirectoryContext domainContext = new DirectoryContext(DirectoryContextType.Domain, domainDnsName);

			try
			{
				Domain current = Domain.GetDomain(domainContext);
				Tracer.TraceFormatInfo(Properties.Resources.TrustedDomainsLookup, errorLog.ServerName);

				domain = current;
				// A failure to list trusted domains only costs a warning; trustedDomains stays the
				// empty list and the walk goes on.
				try
				{
					ICollection<string> trusted = AdUsersCollector.EnumerateTrustedDomains(domain);
					Tracer.TraceFormatInfo(Resources.EnumeratedTrustedDomains, domain, string.Join(Resources.Comma, new List<string>(trusted).ToArray()));
					trustedDomains = trusted;
				}
				catch (Exception ex)
				{
					string mess;
					Exception e = ex;
					mess = Properties.Resources.TrustedDomainsEnumError;
					Tracer.TraceFormatInfo(mess, errorLog.ServerName, e);
					errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, errorLog.ServerName, e.Message)));
				}

				Tracer.TraceFormatInfo(Resources.TrustedForestLookup, errorLog.ServerName);
				Tracer.TraceFormatInfo(Resources.EnumeratedDomainTrustedDomains, trustedDomains.Count, errorLog.ServerName);

				// Only the forest name is kept, since the Domain and Forest objects are disposed
				// in finally and everything after this try works from strings.
				forest = domain.Forest;
				rootName = forest.Name;

				Tracer.TraceFormatInfo(Resources.FoundForestRoot, domain.Name, rootName);
				Tracer.TraceFormatInfo(Resources.GetForest, forest, domain.Name);

				// As with trusted domains, a failure here leaves trustedForests empty and adds a
				// warning.
				try
				{
					trustedForests = AdUsersCollector.EnumerateTrustedForest(forest);
					Tracer.TraceFormatInfo(Resources.EnumeratedForestTrustedForests, forest.Name, string.Join(Resources.Comma, new List<string>(trustedForests).ToArray()));
				}
				catch (Exception ex)
				{
					string mess;
					Exception e = ex;
					mess = Properties.Resources.TrustedForestsEnumError;
					Tracer.TraceFormatInfo(mess, errorLog.ServerName, e);
					errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, errorLog.ServerName, e.Message)));
				}
				
				Tracer.TraceFormatInfo(Resources.EnumerateTrustedDomains, forest, domain.Name);
			}
			catch (Exception ex)
			{
				// Reached when Domain.GetDomain or the forest lookup fails; with no root name
				// nothing can be enumerated, so the method returns after a warning.
				string mess;
				Exception e = ex;
				mess = Properties.Resources.TrustedDomainsEnumError;
				Tracer.TraceFormatInfo(mess, errorLog.ServerName, e);
				errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, errorLog.ServerName, e.Message)));
				return;
			}
			finally
			{
				if (domain != null)
					domain.Dispose();
				if (forest != null)
					forest.Dispose();
			}

			// Example: for nodes in a.x.com and then b.x.com, both in forest x.com, the first call
			// enumerates the x.com global catalog and the second finds x.com here and skips it.
			if (!collectedDomains.Contains(rootName))
			{
				collectedDomains.Put(rootName);

				GalaxyGuardCollectUsersFromForestGC(rootName, errorLog);
			}

			foreach (string name in trustedForests)
				if (!collectedDomains.Contains(name))
				{
					collectedDomains.Put(name);
					GalaxyGuardCollectUsersFromForestGC(name, errorLog);
				}
				
			// This is the only pass with collectGroups true. It is not added to
			// collectedTrustedDomainDns, so if the same name appears in the forest's domain list
			// below it gets another pass with collectGroups false.
			GalaxyGuardCollectUsersFromDomainDCForTrustedDomains(domainDnsName, true, errorLog);

			{
				ICollection<string> rootDomainTrustedDomains = GetForestDomains(rootName, errorLog);
				Tracer.TraceFormatInfo(Resources.ForestDomainList, rootName, string.Join(Resources.Comma, new List<string>(rootDomainTrustedDomains).ToArray()));

				// This loop runs before the trusted-domain loop, so trusted domains in the same
				// forest are already marked and skip the extra EnumerateDcData step there.
				foreach (string trustedName in rootDomainTrustedDomains)
					if (!collectedTrustedDomainDns.Contains(trustedName)) 
					{
					collectedTrustedDomainDns.Put(trustedName);
					GalaxyGuardCollectUsersFromDomainDCForTrustedDomains(trustedName, false, errorLog);
					}

				foreach (string trustedName in trustedDomains)
					if(!collectedTrustedDomainDns.Contains(trustedName))
					{
						collectedTrustedDomainDns.Put(trustedName);
						// Passes the forests already covered through their global catalog, so the
						// DC step runs only for domains whose forest was not covered.
						GalaxyGuardEnumerateTrustedNames(trustedName, collectedDomains.Keys, errorLog);
						GalaxyGuardCollectUsersFromDomainDCForTrustedDomains(trustedName, false, errorLog);
					}


				foreach (string trustedForestName in trustedForests)
				{
					ICollection<string> trustedForestDomains = GetForestDomains(trustedForestName, errorLog);
					Tracer.TraceFormatInfo(Resources.ForestDomainList, trustedForestName, string.Join(Resources.Comma, new List<string>(trustedForestDomains).ToArray()));

					foreach (string trustedName in trustedForestDomains)
						if (!collectedTrustedDomainDns.Contains(trustedName))
						{
							collectedTrustedDomainDns.Put(trustedName);
							GalaxyGuardCollectUsersFromDomainDCForTrustedDomains(trustedName, false, errorLog);
						}
				}
			}
		}

		/// <summary>
		/// Returns the DNS names of all domains in the named forest, disposing each Domain after
		/// reading its name; if enumeration fails part way, the names gathered so far are returned
		/// with a warning.
		/// </summary>
		private ICollection<string> GetForestDomains(string rootName, IServerErrorListener errorLog)
		{
			DirectoryContext forestContext = new DirectoryContext(DirectoryContextType.Forest, rootName);
			ICollection<string> forestDomains = new List<string>();
			Forest forest = null;
			try
			{
				forest = Forest.GetForest(forestContext);

				foreach (Domain d in forest.Domains)
				{
					forestDomains.Add(d.Name);
					Tracer.TraceFormatInfo(Resources.FoundForestDomainName, d.Name, rootName);
					d.Dispose();	
				}
			}
			catch (Exception ex)
			{
				string mess = Properties.Resources.TrustedForestDomainEnumError;
				Tracer.TraceFormatInfo(mess, rootName, ex);
				errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, rootName, ex.Message)));
			}
			finally
			{
				if (forest != null)
					forest.Dispose();
			}

			
			return forestDomains;
		}

		/// <summary>
		/// Runs DomainSearcher over one domain. Any exception becomes a warning naming that domain
		/// under the node's server name, and the done trace is written either way.
		/// </summary>
		private void GalaxyGuardCollectUsersFromDomainDCForTrustedDomains(string trustedName, bool collectGroups, IServerErrorListener errorLog)
		{
			Tracer.TraceFormatInfo(Resources.DomainUsersAndGroupsEnum, trustedName);
			try
			{
				domainSearcher.EnumerateDomainData(trustedName, collectGroups, errorLog);
			}
			catch (Exception ex)
			{
				string mess;
				Exception e = ex;
				mess = Properties.Resources.DomainUsersAndGroupsEnumError;
				Tracer.TraceFormatInfo(mess, trustedName, e);
				errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, trustedName, e.Message)));
			}
			Tracer.TraceFormatInfo(Resources.DomainUsersAndGroupsEnumDone, trustedName);
		}

		/// <summary>
		/// Same wrapping as above, for the global catalog enumeration of one forest.
		/// </summary>
		private void GalaxyGuardCollectUsersFromForestGC(string forestRootName, IServerErrorListener errorLog)
		{
			Tracer.TraceFormatInfo(Resources.UniversalSecurityGroupsEnum, forestRootName);

			try
			{
				globalCatalogSearcher.EnumerateGcData(forestRootName, errorLog);
			}
			catch (Exception ex)
			{
				string mess;
				Exception e = ex;
				mess = Properties.Resources.UniversalSecurityGroupsEnumError;
				Tracer.TraceFormatInfo(mess, forestRootName, e);
				errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, forestRootName, e.Message)));
			}

			Tracer.TraceFormatInfo(Resources.UniversalSecurityGroupsEnumDone, forestRootName);
		}

		/// <summary>
		/// Resolves the forest of a trusted domain and runs the DC enumeration only when that
		/// forest is not in trustedForestNames; a domain whose forest was already walked through
		/// its global catalog is skipped with a trace.
		/// </summary>
		private void GalaxyGuardEnumerateTrustedNames(string trustedName, ICollection<string> trustedForestNames, IServerErrorListener errorLog)
		{
			Tracer.TraceFormatInfo(Resources.UniversalSecurityGroupsEnum2, trustedName);
			try
			{
				string forestName = AdUsersCollector.GetDomainForestName(trustedName);
				Tracer.TraceFormatInfo(Resources.FoundDomain_Forest, trustedName, forestName);
				if (!trustedForestNames.Contains(forestName))
				{
					globalCatalogSearcher.EnumerateDcData(trustedName, errorLog);
				}
				else
				{
					Tracer.TraceFormatInfo(Resources.Skip_MandatoryForestEnumerationRequired, trustedName);
				}
			}
			catch (Exception ex)
			{
				string mess;
				Exception e = ex;
				mess = Properties.Resources.UniversalSecurityGroupsEnumError;
				Tracer.TraceFormatInfo(mess, trustedName, e);
				errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, trustedName, e.Message)));
			}
			Tracer.TraceFormatInfo(Resources.UniversalSecurityGroupsEnumDone2, trustedName);
		}

		/// <summary>
		/// Walks every DN the mapper knows, puts its account in accountTable and links it to each
		/// group DN from groupMemberOfTable that also resolves to an account; unresolved DNs are
		/// traced and skipped. The whole collection is walked on every node, so accounts from
		/// earlier nodes are put again.
		/// </summary>
		private void AssignMemberOf()
		{
			foreach (string dn in dnMapper.DnCollection)
			{
				AccountData account = dnMapper.GetAccountByDn(dn);
				if(account == null)
				{
					Tracer.TraceFormatInfo(Resources.DnHaventBeenCollected, dn);
					continue;
				}

				accountTable.Put(account);

				foreach (string gdn in groupMemberOfTable.GetMemberOf(dn))
				{
					AccountData groupAccount = dnMapper.GetAccountByDn(gdn);
					if(groupAccount != null)
						account.PutMemberOf(groupAccount);
					else
						Tracer.TraceFormatInfo(TraceLevel.Level50, Resources.DnHaventBeenCollected1, gdn, account.DownLevelLogonName, account.Sid);
				}
			}
		}

		private void CollectAccounts0(BaseNode node, IErrorListener globalErrorLog)
		{
			if(collectedServers.Contains(node))
				return;
			
			collectedServers.Put(node);
			string serverName = node.ServerData.ServerName;
			string domainDnsName = node.ServerData.DomainDnsName;

			// Warnings raised for this node carry its server name before they reach the global
			// log.
			IServerErrorListener errorLog = new ServerErrorListener(node.ServerData.ServerName, globalErrorLog);

			if (node.ServerData.DomainDnsName != null)
			{
				Tracer.TraceFormatInfo(Resources.StartedEnumingUsersAndGroups, errorLog.ServerName, domainDnsName);
				Tracer.TraceFormatInfo(Resources.Trying_CollectDomainUsersAndGroups, domainDnsName);

				CollectDomainUsersAndGroups(node.ServerData.DomainDnsName, errorLog);
				Tracer.TraceFormatInfo(Resources.CollectDomainUsersAndGroupsDone, domainDnsName);
			}
			else
			{
				Tracer.TraceFormatInfo(Resources.SkipCollectingDomainUsersAndGroups, serverName);
			}
			// Runs even when domain collection was skipped, so accounts mapped by earlier nodes
			// are still put and linked.
			AssignMemberOf();


			Tracer.TraceFormatInfo(Resources.StartedEnumerationLocalAndDomainUsers, serverName);
			try
			{
				// A missing account domain SID skips local enumeration. A SID equal to the primary
				// domain SID also skips it, because the accounts then belong to the domain handled
				// above.
				if (node.ServerData.AccountDomainSid == null)
				{
					Tracer.TraceFormatInfo(Resources.SkipCollectingLocalGroups, serverName);
				}
				else
				{
					if (node.ServerData.AccountDomainSid == node.ServerData.PrimaryDomainSid)
					{
						Tracer.TraceFormatInfo(Resources.AccountDomainSidIsTheSame, serverName);
					}
					else
					{
						LocalUsersCollector col;

						// NetApp servers get their own collector; every other server type uses
						// LocalUsersCollector, and both write into accountTable directly.
						if(this.serverTypesProvider.GetServerType(node.ServerData.ServerName) == ServerType.NetApp)
						{
							col = new NetAppLocalUsersCollector(node, errorLog);
						}
						else
						{
							col = new LocalUsersCollector(node, errorLog);
						}

						col.EnumerateLocalUsersAndGroups(accountTable);
					}
				}
			}
			catch (Exception ex)
			{
				string mess = Properties.Resources.LocalUsersAndGroupsEnumError;
				Tracer.TraceFormatInfo(mess, serverName, ex);
				errorLog.Add(new Error(SeverityLevel.Warning, errorLog.ServerName, Funcs.CurrentCultureFormatter(mess, serverName, ex.Message)));
			}

			Tracer.TraceFormatInfo(Resources.CollectLocalAndDomainUsersDone, serverName);
			// The count covers every node collected so far, not just this one.
			Tracer.TraceFormatInfo(Resources.TotalAccountsCount, serverName, accountTable.Count);
		}
	}
}
