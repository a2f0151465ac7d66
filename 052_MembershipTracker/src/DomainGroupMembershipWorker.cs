/*
 * Converts a batch of group identities into distinct membership records with one subtree search on
 * its connection. The filter ORs a SID attribute against the hex form of each group's SID bytes
 * and loads four attributes. Results are walked through a SafeEnumerable that hands enumeration
 * errors to ReportSearchError. They are then mapped by CreatePair, and pairs without a second
 * element are dropped. Convert removes duplicates with GroupMembershipComparer and materializes
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

/// <summary>
/// Resolves the memberships of groups on one directory connection
/// </summary>
sealed partial class DomainGroupMembershipWorker : IConverter<SecurityIdentity, IGroupMembership>
{
    readonly IDirectoryConnection _connection;
    readonly IRefreshErrorSink _errorSink;
    readonly IGroupMembershipFactory _membershipFactory;

    public DomainGroupMembershipWorker(IDirectoryConnection connection, IRefreshErrorSink errorSink, IGroupMembershipFactory membershipFactory)
    {
        _membershipFactory = membershipFactory;
        _errorSink = errorSink;
        _connection = connection;
    }

    public IEnumerable<IGroupMembership> Convert(IEnumerable<SecurityIdentity> groups)
    {
        // ToArray forces the lazy query from LoadMemberships to run to completion here, so result
        // enumeration and error reporting happen inside Convert rather than later.
        return LoadMemberships(groups).Distinct(new GroupMembershipComparer()).ToArray();
    }

    IEnumerable<IGroupMembership> LoadMemberships(IEnumerable<SecurityIdentity> groups)
    {
        TraceLogger.TraceInformation(StringResolver.GetString(1705630446));
        string sidAttribute = StringResolver.GetString(1705630541);
        // Every group contributes one term to a single OR filter, so the whole batch is answered
        // by one search.
        string filter = LdapFilterHelper.BuildOrFilter(sidAttribute, groups.Select(g => BinaryConverter.ToHexString(g.sidBytes)));
        IEnumerable<ISearchResult> results = _connection.Search(filter, new[]
        {
            StringResolver.GetString(1705630390),
            StringResolver.GetString(1705630541),
            StringResolver.GetString(1705630381),
            StringResolver.GetString(1705630365)
        }, System.DirectoryServices.SearchScope.Subtree);
        _connection.Close();
        TraceLogger.TraceInformation(StringResolver.GetString(1705631089));
        return new SafeEnumerable<ISearchResult>(results.GetEnumerator(), ReportSearchError)
            .Select(CreatePair)
            .Where(pair => pair.GetSecond() != null)
            .Select(pair => pair.GetSecond());
    }

    public string GetDescription()
    {
        return _connection.GetName();
    }

    /// <summary>
    /// Search and enumeration failures are filed under GroupEnumeration. ReportResolveError files
    /// failures under GroupPropertyReading.
    /// </summary>
    void ReportSearchError(Exception exception)
    {
        _errorSink.ReportError(RefreshInfoGroup.GroupEnumeration, exception);
    }

    void ReportResolveError(Exception exception)
    {
        _errorSink.ReportError(RefreshInfoGroup.GroupPropertyReading, exception);
    }
}
