using System;
using MembershipTracker.Interfaces.Data;

/// <summary>
/// The half of DomainGroupMembershipWorker that was not shipped: a search result paired with the
/// membership built from it; a result that fails to build is reported and pairs with null.
/// </summary>
sealed partial class DomainGroupMembershipWorker
{
    Pair<ISearchResult, IGroupMembership> CreatePair(ISearchResult result)
    {
        IGroupMembership membership = null;
        try
        {
            membership = _membershipFactory.CreateGroupMembership(result);
        }
        catch (Exception exception)
        {
            ReportResolveError(exception);
        }
        return new Pair<ISearchResult, IGroupMembership>(result, membership);
    }
}
