/*
 * Declares the storage side. A membership store answers lookups, runs raw queries into a
 * DataTable, clears data and opens disposable sessions that take batches of memberships and a
 * Commit call. Legacy readers return old-format memberships. A writer builds a user from directory
 * properties, and builds a UserMembership from that user plus the SecurityIdentity values of the
 * user's groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Legacy;

internal interface IMembershipSession : IDisposable
{
    void Store(IEnumerable<IUserMembership> memberships);

    void Commit();
}

internal interface IMembershipStore
{
    bool IsInGroup(IUser user, IGroup group);

    IUserMembership GetMembership(IUser user);

    IUserMembership GetMembership(Guid membershipId);

    IMembershipSession OpenSession();

    DataTable QueryTable(string query);

    void ClearAll();
}

internal interface IGroupListQuery : IDisposable
{
    IList<IGroup2> GetUserGroups(Guid membershipId);
}

internal interface IMembershipListQuery : IDisposable
{
    IList<IGroupMembership> GetMemberships(Guid membershipId);
}

internal interface ILegacyMembershipReader
{
    ILegacyUserMembership GetMembership(IUser user);

    ILegacyUserMembership GetMembership(Guid membershipId);

    void ClearAll();
}

internal interface IMembershipWriter
{
    UserMembership CreateMembership(IUser2 user, IEnumerable<SecurityIdentity> groups);

    IUser2 CreateUser(MembershipTracker.AD.IADProperties properties);
}
