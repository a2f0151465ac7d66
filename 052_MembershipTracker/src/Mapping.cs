/*
 * Declares the contracts that turn directory data into membership records. A membership source
 * builds a MembershipMerger from a set of users, and a user loader reads the IUserMembership list
 * out of that merger. A membership factory creates a user-to-group mapper and a group-identity
 * mapper for each source name, and both are given an IRefreshErrorSink that takes failures tagged
 * with a RefreshInfoGroup. Mapping results expose their keys and their left and right values, and
 * they accept converters.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;

internal interface IUserMembershipLoader
{
    IList<IUserMembership> GetUserMemberships(MembershipMerger merger);
}

internal interface IGroupMembershipMapper
{
    ITryGroupLookup MapGroupMemberships(IEnumerable<SecurityIdentity> identities);
}

internal interface IUserGroupMapper
{
    IMappingResult<IUser, UserMembership> MapUsersToGroups(IEnumerable<IUser> users);
}

internal interface IMappingResult<TKey, TValue>
{
    void Apply(IConverter<TKey, TValue> converter);

    IEnumerable<string> GetKeys();

    IEnumerable<TKey> GetLeftValues();

    IEnumerable<TValue> GetRightValues();
}

internal interface IStringResolver
{
    string ResolveString(string value);
}

internal interface IMembershipSource
{
    MembershipMerger BuildUserResults(IEnumerable<IUser> users);
}

internal interface IUserFilter
{
    bool Matches(IUser user);
}

internal interface IRefreshErrorSink
{
    void ReportError(RefreshInfoGroup group, Exception exception);
}

internal interface IRefreshable
{
    void Refresh();
}

internal interface IConverter<TSource, TResult>
{
    IEnumerable<TResult> Convert(IEnumerable<TSource> source);

    string GetDescription();
}

internal interface IGroupMembershipFactory
{
    IGroupMembership CreateGroupMembership(ISearchResult searchResult);
}

internal interface ITryGroupLookup : IMappingResult<SecurityIdentity, IGroupMembership>
{
    /// <summary>
    /// Follows the Try pattern: the bool reports whether the string key was found.
    /// </summary>
    bool TryGetGroupMembership(string key, out IGroupMembership groupMembership);
}

internal interface IMembershipFactory
{
    IUserGroupMapper CreateUserGroupMapper(string source, IRefreshErrorSink errorSink);

    IGroupMembershipMapper CreateGroupMembershipMapper(string source, IRefreshErrorSink errorSink);
}
