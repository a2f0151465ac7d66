/*
 * Exposes a forest as a directory source, listing its global catalogs and the domains reachable
 * through it. Both lists are built once on first call and cached. Each domain entry gets a new
 * DomainContext that reuses this context's credentials. A separate wrapper adapts one directory
 * search result and builds its property bag lazily.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using MembershipTracker.Common;
using MembershipTracker.Data;
using MembershipTracker.Tracing;

internal sealed class ForestSource : DisposableObject, IDomainContext, IDisposable, INamedObject {
    private readonly DomainContext context;
    private Forest forest;
    private List<IGlobalCatalogConnection> connections;
    private List<IDirectorySource> domains;

    internal ForestSource(Forest sourceForest, DomainContext domainContext) {
        context = domainContext;
        forest = sourceForest;
    }

    /// <summary>
    /// The name is the domain of the context, not the forest's own name.
    /// </summary>
    public string GetName() {
        return context.GetDomain();
    }

    public IList<IGlobalCatalogConnection> GetConnections() {
        if (connections == null) {
            MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705630525));
            connections = new List<IGlobalCatalogConnection>();
            var catalogs = forest.GlobalCatalogs;
            // A catalog whose Close throws is traced with its name and left out of the list. The
            // list can therefore be shorter than the forest's catalog count; for example, 3
            // catalogs with one failing give 2 connections.
            for (int index = 0; index < catalogs.Count; index++) {
                var connection = new GlobalCatalogConnection(catalogs[index], context.GetCredentials());
                try {
                    connection.Close();
                    connections.Add(connection);
                } catch (Exception error) {
                    MembershipTracker.Tracing.TraceLogger.TraceError(StringResolver.GetString(1705630577), connection.GetName(), error.ToString());
                }
            }
        }

        return connections;
    }

    public IList<IDirectorySource> GetDomains() {
        if (domains == null) {
            MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705630680));
            domains = new List<IDirectorySource>();
            // Each pair's key becomes the domain for a new context, and its value is passed to
            // DirectoryConnection. The pairs come from DirectorySearchHelper.ListGroupSidPairs for
            // this context.
            foreach (var pair in DirectorySearchHelper.ListGroupSidPairs(context)) {
                MembershipTracker.Tracing.TraceLogger.TraceInformation(StringResolver.GetString(1705630151), pair.GetKey(), pair.GetValue());
                domains.Add(new DirectoryConnection(new DomainContext(pair.GetKey(), context.GetCredentials()), pair.GetValue()));
            }
        }

        return domains;
    }

    /// <summary>
    /// Only the forest is disposed here; the cached catalog and domain connections are not
    /// released.
    /// </summary>
    protected override void ReleaseManagedResources() {
        if (forest != null) {
            forest.Dispose();
            forest = null;
        }

        base.ReleaseManagedResources();
    }
}

internal sealed class SearchResultEntry : ISearchResult {
    private readonly System.DirectoryServices.SearchResult searchResult;
    private MembershipTracker.AD.IADProperties properties;

    internal SearchResultEntry(System.DirectoryServices.SearchResult result) {
        searchResult = result;
    }

    /// <summary>
    /// Each call creates a new DirectoryService from a fresh directory entry; nothing is cached.
    /// </summary>
    public IDirectoryConnection GetConnection() {
        return new DirectoryService(searchResult.GetDirectoryEntry());
    }

    /// <summary>
    /// The bag is created on first call, and the same instance is returned afterwards.
    /// </summary>
    public MembershipTracker.AD.IADProperties GetProperties() {
        if (properties == null) {
            var bag = new ADPropertyBag(searchResult.Properties);
            properties = bag;
        }

        return properties;
    }
}
