/*
 * Resolves memberships for a set of groups by seeding a GroupMembershipStore with them and letting
 * a DomainRefresher fill it. The refresher uses the directory source and error sink given at
 * construction. It receives CreateWorker, so every connection it asks for gets a new
 * DomainGroupMembershipWorker. The filled store is returned as the lookup.
 */
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

/// <summary>
/// Resolves group memberships by refreshing a <see cref="IDirectorySource"/>
/// </summary>
sealed class DomainGroupImporter : IGroupMembershipMapper
{
    readonly IGroupMembershipFactory _membershipFactory;
    readonly IDirectorySource _directorySource;
    readonly IRefreshErrorSink _errorSink;

    public DomainGroupImporter(IDirectorySource directorySource, IRefreshErrorSink errorSink, IGroupMembershipFactory membershipFactory)
    {
        _errorSink = errorSink;
        _directorySource = directorySource;
        _membershipFactory = membershipFactory;
    }

    public ITryGroupLookup MapGroupMemberships(IEnumerable<SecurityIdentity> groups)
    {
        // Count() enumerates groups once for the trace, before the store enumerates them again.
        TraceLogger.TraceInformation(StringResolver.GetString(1705630758), groups.Count());
        var store = new GroupMembershipStore(groups);
        var refresher = new DomainRefresher<SecurityIdentity, IGroupMembership>(_directorySource, _errorSink, store, CreateWorker);
        refresher.Refresh();
        TraceLogger.TraceInformation(StringResolver.GetString(1705630733));
        return store;
    }

    /// <summary>
    /// Each worker shares the error sink and membership factory but is bound to the connection it
    /// is given.
    /// </summary>
    IConverter<SecurityIdentity, IGroupMembership> CreateWorker(IDirectoryConnection connection)
    {
        return new DomainGroupMembershipWorker(connection, _errorSink, _membershipFactory);
    }
}
