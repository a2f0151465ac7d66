using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.AD;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

/// <summary>
/// Combination of one <see cref="MembershipRefresher"/> per forest forming a <see cref="MembershipMerger"/>
/// </summary>
sealed class ForestMembershipImporter : IMembershipSource
{
    readonly ADCredentials _rds;
    readonly IEnumerable<string> _baseADRoutes;

    public ForestMembershipImporter(ADCredentials listCaliserCredentials, IEnumerable<string> baseAdRoutes)
    {
        _rds = listCaliserCredentials;
        _baseADRoutes = baseAdRoutes;
    }

    /// <summary>
    /// Builds one refresher per forest and merges their results; problems for one forest are
    /// reported under the Forest area without stopping the others.
    /// </summary>
    public MembershipMerger BuildUserResults(IEnumerable<IUser> users)
    {
        MembershipMerger results = new MembershipMerger();
        // With no base routes there is nothing to locate, so an empty merger is returned.
        if (!_baseADRoutes.Any())
        {
            TraceLogger.TraceInformation("No base routes to get all users from");
            return results;
        }

        // We need to create a dictionary for each forest
        Dictionary<string, List<GlobalCatalogConnection>> routeCollectionByForest = GlobalCatalogLocator.LocateGlobalCatalogs(_baseADRoutes, _rds, out List<string> errors);
        // Catalog lookup errors are recorded as results rather than thrown, so forests that were
        // located are still processed.
        foreach (var error in errors)
        {
            results.ReportError(RefreshInfoGroup.Forest, new Exception(error));
        }

        foreach (var forestCollectionGroup in routeCollectionByForest)
        {
            try
            {
                // The key is the forest name, the value holds the global catalogs of that forest
                IEnumerable<string> catalogNames = forestCollectionGroup.Value.Select(c => c.GetName());
                // The forest name becomes the domain context and its catalog names become the
                // servers, so each forest is searched only through its own global catalogs.
                IMembershipSource source = new MembershipRefresher(new DomainContext(forestCollectionGroup.Key, _rds, catalogNames), forestCollectionGroup.Value.ToArray());

                // Combine search results
                results.MergeFrom(source.BuildUserResults(users));
            }
            catch (Exception e)
            {
                results.ReportError(RefreshInfoGroup.Forest, e);
            }
        }

        return results;
    }
}
