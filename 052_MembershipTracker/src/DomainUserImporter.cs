/*
 * Maps users to their group memberships by seeding a UserMembershipIndex with the users and
 * letting a DomainRefresher fill it from the directory source. The refresher calls CreateLoader
 * for each connection it uses. Every loader shares the error sink, the membership writer and the
 * database file path. The filled index is returned as the mapping result, with start and end
 * traced.
 */
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Tracing;

/// <summary>
/// Maps users to their groups by refreshing a <see cref="IDirectorySource"/>
/// </summary>
sealed class DomainUserImporter : IUserGroupMapper
{
    readonly IRefreshErrorSink _errorSink;
    readonly IDirectorySource _directorySource;
    readonly IMembershipWriter _writer;
    /// <summary>
    /// Passed unchanged to every MembershipLoader this importer creates.
    /// </summary>
    readonly string _databaseFilePath;

    public DomainUserImporter(IDirectorySource directorySource, string databaseFilePath, IRefreshErrorSink errorSink, IMembershipWriter writer)
    {
        _directorySource = directorySource;
        _errorSink = errorSink;
        _writer = writer;
        _databaseFilePath = databaseFilePath;
    }

    public IMappingResult<IUser, UserMembership> MapUsersToGroups(IEnumerable<IUser> users)
    {
        // Count() enumerates users once for the trace, before the index enumerates them again.
        TraceLogger.TraceInformation(StringResolver.GetString(1705631331), users.Count());
        var index = new UserMembershipIndex(users);
        var refresher = new DomainRefresher<IUser, UserMembership>(_directorySource, _errorSink, index, CreateLoader);
        refresher.Refresh();
        TraceLogger.TraceInformation(StringResolver.GetString(1705631303));
        return index;
    }

    IConverter<IUser, UserMembership> CreateLoader(IDirectoryConnection connection)
    {
        return new MembershipLoader(connection, _errorSink, _writer, _databaseFilePath);
    }
}
