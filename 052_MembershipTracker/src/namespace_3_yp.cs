/*
 * Writes user group memberships to a database inside one transaction. The writer opens its
 * transaction and prepares one parameterized command with nine parameters in its constructor.
 * Store fills the user-level values once per membership and the group-level values once per group,
 * running the command once per group. Commit only sets a flag; the transaction is actually
 * committed or rolled back in Dispose, so callers must call Commit before disposing to keep the
 * writes. The file also declares a membership factory whose mapper methods are not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MembershipTracker.Common;
using MembershipTracker.Data.Exceptions;
using MembershipTracker.Interfaces.Data;

internal sealed class MembershipWriter : IMembershipSession, System.IDisposable {
    private readonly System.Data.Common.DbConnection connection;
    private readonly System.Data.Common.DbTransaction transaction;
    private readonly DbCommandHelper command;
    private bool committed;

    /// <summary>
    /// The transaction starts as soon as the writer is built, so the connection passed in must
    /// already be open.
    /// </summary>
    public MembershipWriter(System.Data.Common.DbConnection dbConnection) {
        connection = dbConnection;
        transaction = dbConnection.BeginTransaction();
        command = new DbCommandHelper(dbConnection, StringResolver.GetString(1705631266));
        // Parameters are only declared here. The first Guid is filled per membership in Store, and
        // the second per group.
        command.AddParameter(StringResolver.GetString(1705627956), System.Data.DbType.Guid);
        command.AddParameter(StringResolver.GetString(1705627920), System.Data.DbType.Guid);
        command.AddParameter(StringResolver.GetString(1705627905), System.Data.DbType.DateTime);
        command.AddParameter(StringResolver.GetString(1705628151), System.Data.DbType.String);
        command.AddParameter(StringResolver.GetString(1705628135), System.Data.DbType.String);
        command.AddParameter(StringResolver.GetString(1705628116), System.Data.DbType.String);
        command.AddParameter(StringResolver.GetString(1705628102), System.Data.DbType.String);
        command.AddParameter(StringResolver.GetString(1705628089), System.Data.DbType.String);
        command.AddParameter(StringResolver.GetString(1705628073), System.Data.DbType.String);
    }

    public void Store(System.Collections.Generic.IEnumerable<IUserMembership> memberships) {
        foreach (var membership in memberships) {
            command.SetParameter(StringResolver.GetString(1705627956), membership.UserMembershipGuid);
            command.SetParameter(StringResolver.GetString(1705627905), membership.CollectionTime);
            command.SetParameter(StringResolver.GetString(1705628151), membership.User.UserName);
            command.SetParameter(StringResolver.GetString(1705628135), membership.User.UserSid);
            command.SetParameter(StringResolver.GetString(1705628116), membership.User.DomainName);
            // A membership with no groups runs the command zero times, so this loop writes nothing
            // for it. The user values set above carry over to every group row.
            foreach (var groupMembership in membership.Groups) {
                command.SetParameter(StringResolver.GetString(1705627920), groupMembership.Id);
                command.SetParameter(StringResolver.GetString(1705628102), groupMembership.Group.GroupName);
                command.SetParameter(StringResolver.GetString(1705628089), groupMembership.Group.GroupSid);
                command.SetParameter(StringResolver.GetString(1705628073), groupMembership.Group.Domain);
                command.Execute();
            }
        }

        // These two statements run once after all rows, not once per membership, on the same
        // connection that holds the transaction.
        SqliteHelper.ExecuteNonQuery(connection, MessageResources.GetString04());
        SqliteHelper.ExecuteNonQuery(connection, StringResolver.GetString(1705628058));
    }

    /// <summary>
    /// Without a prior Commit call, everything written through this writer since construction is
    /// rolled back. The connection itself is not disposed here and stays with the caller.
    /// </summary>
    public void Dispose() {
        if (committed) {
            transaction.Commit();
        } else {
            transaction.Rollback();
        }

        command.Dispose();
        transaction.Dispose();
    }

    public void Commit() {
        committed = true;
    }
}

/// <summary>
/// Stores a locator, but both factory methods throw NotSupportedException, so any call through this
/// provider fails on first use.
/// </summary>
internal sealed class StubDirectoryProvider : IMembershipFactory {
    private readonly IDirectoryLocator locator;

    public StubDirectoryProvider(IDirectoryLocator directoryLocator) {
        locator = directoryLocator;
    }

    public IUserGroupMapper CreateUserGroupMapper(string name, IRefreshErrorSink errorSink) {
        throw new NotSupportedException();
    }

    public IGroupMembershipMapper CreateGroupMembershipMapper(string name, IRefreshErrorSink errorSink) {
        throw new NotSupportedException();
    }
}
