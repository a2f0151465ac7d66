/*
 * Resolves group memberships against a fixed set of directory connections instead of a directory
 * source. A GroupMembershipStore seeded with the groups is filled by a SyncRunner, which obtains
 * DomainGroupMembershipWorker instances through CreateWorker. The store is returned as the lookup,
 * with start and end traced using the same messages as DomainGroupImporter.
 */
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

/// <summary>
/// Resolves group memberships over several directory connections
/// </summary>
sealed class ForestGroupImporter : IGroupMembershipMapper
{
    readonly IGroupMembershipFactory _membershipFactory;
    /// <summary>
    /// Handed to SyncRunner, which passes connections to CreateWorker.
    /// </summary>
    readonly IEnumerable<IDirectoryConnection> _connections;
    readonly IRefreshErrorSink _errorSink;

    public ForestGroupImporter(IEnumerable<IDirectoryConnection> connections, IRefreshErrorSink errorSink, IGroupMembershipFactory membershipFactory)
    {
        _errorSink = errorSink;
        _connections = connections;
        _membershipFactory = membershipFactory;
    }

    public ITryGroupLookup MapGroupMemberships(IEnumerable<SecurityIdentity> groups)
    {
        TraceLogger.TraceInformation(StringResolver.GetString(1705630758), groups.Count());
        var store = new GroupMembershipStore(groups);
        var runner = new SyncRunner<SecurityIdentity, IGroupMembership>(_connections, _errorSink, store, CreateWorker);
        runner.Run();
        TraceLogger.TraceInformation(StringResolver.GetString(1705630733));
        return store;
    }

    IConverter<SecurityIdentity, IGroupMembership> CreateWorker(IDirectoryConnection connection)
    {
        return new DomainGroupMembershipWorker(connection, _errorSink, _membershipFactory);
    }
}
