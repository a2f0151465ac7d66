/*
 * Gathers user membership results across a forest. For each domain entry the forest locator
 * reports for the stored context, a MembershipRefresher2 runs with that domain's name and the same
 * credentials. Its results are merged into one MembershipMerger.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;

/// <summary>
/// Collects user results from every domain of the forest.
/// </summary>
internal sealed class ForestMembershipReader : IMembershipSource
{
    private readonly DomainContext context;

    public ForestMembershipReader(DomainContext context)
    {
        this.context = context;
    }

    public MembershipMerger BuildUserResults(IEnumerable<IUser> users)
    {
        var result = new MembershipMerger();
        foreach (IDirectorySource domain in Singleton<ForestLocator>.GetInstance().GetDomainEntries(this.context))
        {
            try
            {
                IMembershipSource source = new MembershipRefresher2(new DomainContext(domain.GetName(), this.context.GetCredentials()));
                result.MergeFrom(source.BuildUserResults(users));
            }
            catch (Exception ex)
            {
                // A failing domain is recorded as a Forest error and the loop continues, so one
                // unreachable domain leaves the others' results intact.
                result.ReportError(RefreshInfoGroup.Forest, ex);
            }
        }

        return result;
    }
}
