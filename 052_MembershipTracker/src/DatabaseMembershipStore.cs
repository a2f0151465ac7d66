/*
 * Reads the group memberships stored under one membership Guid from a database reached through a
 * DbProviderFactory. The connection and the single parameterized query are both opened lazily on
 * first use and then kept for the life of the object. Every later call reuses that same open
 * connection and command. Disposal releases the command before the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MembershipTracker.Common;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;

internal sealed class DatabaseMembershipStore : DisposableObject, IMembershipListQuery, IDisposable {
    private readonly string connectionString;
    private readonly DbProviderFactory factory;
    private DbCommandHelper command;
    private DbConnection connection;

    public DatabaseMembershipStore(DbProviderFactory providerFactory, string dbConnectionString) {
        factory = providerFactory;
        connectionString = dbConnectionString;
    }

    /// <summary>
    /// The command is created once with a single Guid parameter; GetMemberships only changes that
    /// parameter's value between calls.
    /// </summary>
    private DbCommandHelper GetCommand() {
        if (command == null) {
            command = new DbCommandHelper(GetConnection(), StringResolver.GetString(1705627453));
            command.AddParameter(StringResolver.GetString(1705627956), DbType.Guid);
        }

        return command;
    }

    /// <summary>
    /// CreateConnection can return null for a provider, which is turned into
    /// InvalidOperationException here before the connection string is set and Open is called.
    /// </summary>
    private DbConnection GetConnection() {
        if (connection == null) {
            connection = factory.CreateConnection();
            if (connection == null) {
                throw new InvalidOperationException(StringResolver.GetString(1705627241));
            }

            connection.ConnectionString = connectionString;
            connection.Open();
        }

        return connection;
    }

    public IList<IGroupMembership> GetMemberships(Guid membershipGuid) {
        var memberships = new List<IGroupMembership>();
        GetCommand().SetParameter(StringResolver.GetString(1705627956), membershipGuid);
        // Each row maps column 0 to the membership Guid and columns 1 to 3 to the three strings
        // passed to Group; a query with no rows gives an empty list.
        using (var reader = GetCommand().ExecuteReader()) {
            while (reader.Read()) {
                var group = new Group(reader.GetString(1), reader.GetString(2), reader.GetString(3));
                memberships.Add(new GroupMembership(reader.GetGuid(0), group));
            }
        }

        return memberships;
    }

    /// <summary>
    /// Fields are set to null after disposal so that a repeated release does not dispose them a
    /// second time.
    /// </summary>
    protected override void ReleaseManagedResources() {
        if (command != null) {
            command.Dispose();
            command = null;
        }

        if (connection != null) {
            connection.Dispose();
            connection = null;
        }

        base.ReleaseManagedResources();
    }
}
