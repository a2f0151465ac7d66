/*
 * Process-wide cache mapping each discovered forest to the directory sources found for it. A
 * lookup scans the cached source lists for one whose name equals the requested domain, ignoring
 * case. On a miss it enumerates name pairs for the domain, builds one connection per pair,
 * resolves the forest and caches the list under a new forest key. The two public methods share
 * this path, returning the key or its list respectively.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using MembershipTracker.Tracing;

internal sealed class ForestLocator : Singleton<ForestLocator>
{
	/// <summary>
	/// Keyed by the forest object created on each miss; entries are added here but not removed.
	/// </summary>
	private readonly IDictionary<IDomainContext, IList<IDirectorySource>> LogonServers = new Dictionary<IDomainContext, IList<IDirectorySource>>();

	private ForestLocator()
	{
	}

	public IDomainContext FindOrCreateForest(DomainContext context)
	{
		foreach (KeyValuePair<IDomainContext, IList<IDirectorySource>> item in LogonServers)
		{
			IList<IDirectorySource> value = item.Value;
			if (value.FirstOrDefault((IDirectorySource dc) => dc.GetName().Equals(context.GetDomain(), StringComparison.OrdinalIgnoreCase)) != null)
			{
				return item.Key;
			}
		}
		return MapDomainForest(context);
	}

	public IEnumerable<IDirectorySource> GetDomainEntries(DomainContext context)
	{
		foreach (KeyValuePair<IDomainContext, IList<IDirectorySource>> item in LogonServers)
		{
			IList<IDirectorySource> value = item.Value;
			if (value.FirstOrDefault((IDirectorySource dc) => dc.GetName().Equals(context.GetDomain(), StringComparison.OrdinalIgnoreCase)) != null)
			{
				return item.Value;
			}
		}
		IDomainContext key = MapDomainForest(context);
		// MapDomainForest has just stored the list under this key, so the indexer finds it.
		return LogonServers[key];
	}

	private Forest GetTrustProviderForest(DomainContext context)
	{
		DirectoryContext directoryContext;
		// With no group names, the domain is asked for its forest name; otherwise the first group
		// name is contacted as a directory server to find the forest.
		if (context.GetGroupNames().Count == 0)
		{
			Domain domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, context.GetDomain(), context.GetCredentials().UserName, context.GetCredentials().Password));
			directoryContext = new DirectoryContext(DirectoryContextType.Forest, domain.Forest.Name, context.GetCredentials().UserName, context.GetCredentials().Password);
		}
		else
		{
			directoryContext = new DirectoryContext(DirectoryContextType.DirectoryServer, context.GetGroupNames().First(), context.GetCredentials().UserName, context.GetCredentials().Password);
		}
		return Forest.GetForest(directoryContext);
	}

	private IDomainContext MapDomainForest(DomainContext context)
	{
		TraceLogger.TraceInformation(StringResolver.GetString(1705630193), context.GetDomain());
		List<IDirectorySource> list = new List<IDirectorySource>();
		foreach (NamePair pair in DirectorySearchHelper.ListGroupSidPairs(context))
		{
			TraceLogger.TraceInformation(StringResolver.GetString(1705630151), pair.GetKey(), pair.GetValue());
			// Each pair's key becomes the domain of a new context that keeps the caller's
			// credentials and group names.
			list.Add(new DirectoryConnection(new DomainContext(pair.GetKey(), context.GetCredentials(), context.GetGroupNames()), pair.GetValue()));
		}
		// The Forest is disposed when this block ends, after the ForestSource is built and cached.
		using (Forest trustProviderForest = GetTrustProviderForest(context))
		{
			IDomainContext domainForest = new ForestSource(trustProviderForest, new DomainContext(trustProviderForest.Name, context.GetCredentials()));
			LogonServers[domainForest] = list;
			return domainForest;
		}
	}
}
