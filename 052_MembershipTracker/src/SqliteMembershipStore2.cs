/*
 * Reads cached user memberships from a SQLite file. The Connection property opens the database
 * lazily, creating the file if it is missing. The file-name constructor prepares its parameterized
 * commands against that connection, so constructing through it already opens the file. The factory
 * constructor leaves the command fields null, so GetMembership and IsMember depend on the
 * file-name constructor. Lookups return UserMembership2 objects whose groups come from a
 * DbGroupStore built on the same connection string. The DisposableObject release hook disposes the
 * prepared commands and the connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using MembershipTracker.Common;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Legacy;

/// <summary>
/// Used to perform all operations with cache DB.
/// </summary>
internal sealed class SqliteMembershipStore2 : DisposableObject, ILegacyMembershipReader
{
    /// <summary>
    /// Creates connections, connection-string builders, commands and adapters. The file-name
    /// constructor passes in the SQLite factory.
    /// </summary>
    private readonly DbProviderFactory factory;
    private readonly string fileName;
    /// <summary>
    /// Parameters are user name and domain name. Each row gives a membership id, a string column
    /// and the update time.
    /// </summary>
    private DbCommandHelper selectMembershipWithUpdateTimeCommand;
    /// <summary>
    /// Parameters are user name, user domain, group name and group domain. Used when neither group
    /// field has a wildcard.
    /// </summary>
    private DbCommandHelper selectMembershipIdCommand;
    /// <summary>
    /// Its single parameter is a membership id, bound as a Guid.
    /// </summary>
    private DbCommandHelper selectMembershipIdCommand2;
    /// <summary>
    /// Takes the same four parameters as the exact-match command but is chosen for wildcard groups.
    /// A backslash is passed to string.Format when its query text is built.
    /// </summary>
    private readonly DbCommandHelper isUserMemberOfCommand;
    /// <summary>
    /// Built once by ConnectionString, then reused for the connection and for every DbGroupStore
    /// handed out.
    /// </summary>
    private string connectionString;
    private DbConnection connection;

    public SqliteMembershipStore2(DbProviderFactory factory, string fileName)
    {
        this.factory = factory;
        this.fileName = fileName;
    }

    public SqliteMembershipStore2(string fileName)
        : this(SQLiteFactory.Instance, fileName)
    {
        // The first Connection access here creates the file if needed, opens the connection and
        // runs the table check. The later commands reuse that connection.
        this.selectMembershipWithUpdateTimeCommand = new DbCommandHelper(this.Connection, StringResolver.GetString(1705626086));
        this.selectMembershipWithUpdateTimeCommand.AddParameter(StringResolver.GetString(1705628151), DbType.String);
        this.selectMembershipWithUpdateTimeCommand.AddParameter(StringResolver.GetString(1705628116), DbType.String);
        this.selectMembershipIdCommand2 = new DbCommandHelper(this.Connection, StringResolver.GetString(1705625654));
        this.selectMembershipIdCommand2.AddParameter(StringResolver.GetString(1705627956), DbType.Guid);

        this.selectMembershipIdCommand = new DbCommandHelper(this.Connection, StringResolver.GetString(1705625731));
        this.selectMembershipIdCommand.AddParameter(StringResolver.GetString(1705628151), DbType.String);
        this.selectMembershipIdCommand.AddParameter(StringResolver.GetString(1705628116), DbType.String);
        this.selectMembershipIdCommand.AddParameter(StringResolver.GetString(1705628102), DbType.String);
        this.selectMembershipIdCommand.AddParameter(StringResolver.GetString(1705628073), DbType.String);

        this.isUserMemberOfCommand = new DbCommandHelper(this.Connection, string.Format(StringResolver.GetString(1705626552), '\\'));
        this.isUserMemberOfCommand.AddParameter(StringResolver.GetString(1705628151), DbType.String);
        this.isUserMemberOfCommand.AddParameter(StringResolver.GetString(1705628116), DbType.String);
        this.isUserMemberOfCommand.AddParameter(StringResolver.GetString(1705628102), DbType.String);
        this.isUserMemberOfCommand.AddParameter(StringResolver.GetString(1705628073), DbType.String);
    }

    private string ConnectionString
    {
        get
        {
            // The builder gets four key/value pairs: the file name, a true flag, UTC as the
            // DateTimeKind, and another true flag. The string is cached after the first build.
            if (this.connectionString == null)
            {
                var builder = this.factory.CreateConnectionStringBuilder();
                builder.Add(StringResolver.GetString(1705626308), this.fileName);
                builder.Add(StringResolver.GetString(1705626294), true);
                builder.Add(StringResolver.GetString(1705626282), DateTimeKind.Utc);
                builder.Add(StringResolver.GetString(1705626271), true);
                this.connectionString = builder.ConnectionString;
            }

            return this.connectionString;
        }
    }

    private DbConnection Connection
    {
        get
        {
            if (this.connection == null)
            {
                if (!File.Exists(this.fileName))
                {
                    // CreateFile writes an empty database file, so opening succeeds for a path
                    // that did not exist yet.
                    SQLiteConnection.CreateFile(this.fileName);
                }

                this.connection = this.factory.CreateConnection();
                this.connection.ConnectionString = this.ConnectionString;
                this.connection.Open();
                this.VerifyAndCreateTables();
            }

            return this.connection;
        }
    }

    protected override void ReleaseUnManagedResources()
    {
        // Each field is nulled after disposal, so running the release again skips what is already
        // gone. The connection is disposed after the commands created on it.
        if (this.selectMembershipWithUpdateTimeCommand != null)
        {
            this.selectMembershipWithUpdateTimeCommand.Dispose();
            this.selectMembershipWithUpdateTimeCommand = null;
        }

        if (this.selectMembershipIdCommand2 != null)
        {
            this.selectMembershipIdCommand2.Dispose();
            this.selectMembershipIdCommand2 = null;
        }

        if (this.selectMembershipIdCommand != null)
        {
            this.selectMembershipIdCommand.Dispose();
            this.selectMembershipIdCommand = null;
        }

        if (this.connection != null)
        {
            this.connection.Dispose();
            this.connection = null;
        }

        base.ReleaseUnManagedResources();
    }

    /// <summary>
    /// Only the first matching row builds the result, and later rows are read and ignored. User
    /// name and domain come from the argument, and only the User's middle value comes from column
    /// 1. Returns null when no row matches.
    /// </summary>
    public ILegacyUserMembership GetMembership(IUser user)
    {
        ILegacyUserMembership result = null;
        
        this.selectMembershipWithUpdateTimeCommand.SetParameter(StringResolver.GetString(1705628151), user.UserName);
        this.selectMembershipWithUpdateTimeCommand.SetParameter(StringResolver.GetString(1705628116), user.DomainName);
        using (var reader = this.selectMembershipWithUpdateTimeCommand.ExecuteReader())
        {
            while (reader.Read())
            {
                if (result == null)
                {
                    result = new UserMembership2(
                            reader.GetGuid(0),
                            new User(user.UserName, reader.GetString(1), user.DomainName),
                            reader.GetDateTime(2),
                            new DbGroupStore(this.factory, this.ConnectionString));
                }
            }
        }
        
        return result;
    }

    public ILegacyUserMembership GetMembership(Guid legacyMembershipId)
    {
        ILegacyUserMembership result = null;
        
        // Returns null if the id has no row. Otherwise the membership is built entirely from
        // columns 0 to 4 of the first row.
        this.selectMembershipIdCommand2.SetParameter(StringResolver.GetString(1705627956), legacyMembershipId);
        using (var reader = this.selectMembershipIdCommand2.ExecuteReader())
        {
            if (reader.Read())
            {
                result = new UserMembership2(
                        reader.GetGuid(0),
                        new User(reader.GetString(1), reader.GetString(2), reader.GetString(3)),
                        reader.GetDateTime(4),
                        new DbGroupStore(this.factory, this.ConnectionString));
            }
        }
        
        return result;
    }

    public IMembershipSession CreateMembershipReader()
    {
        // The returned MembershipWriter gets this store's shared connection, which is opened here
        // if not yet open.
        return new MembershipWriter(this.Connection);
    }
	
    private void VerifyAndCreateTables()
    {
    }

    public void ClearAll()
    {
        // The first statement runs inside a committed transaction. The second runs after the
        // commit, outside any transaction.
        using (var t = this.Connection.BeginTransaction())
        {
            SqliteHelper.ExecuteNonQuery(this.Connection, StringResolver.GetString(1705626255));
            t.Commit();
        }

        SqliteHelper.ExecuteNonQuery(this.Connection, StringResolver.GetString(1705627095));
    }

    public DataTable GetDataTable(string tableName)
    {
        // tableName fills the query's format placeholder and also names the DataTable filled into
        // the DataSet, which is then looked up by that name.
        string query = string.Format(StringResolver.GetString(1705627074), tableName);
        using (var dbCommand = this.factory.CreateCommand())
        {
            DbDataAdapter adapter = this.factory.CreateDataAdapter();
            try
            {
                dbCommand.CommandText = query;
                dbCommand.Connection = this.Connection;
                
                adapter.SelectCommand = dbCommand;
                var dataSet = new DataSet();
                
                adapter.Fill(dataSet, tableName);
                return dataSet.Tables[tableName];
            }
            finally
            {
                // The adapter is disposed here and the command by the using block, both after the
                // DataTable has been filled and returned.
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
        }
    }

    public bool IsMember(IUser user, IGroup group)
    {
        // No row gives null and returns false. Any other value goes through Convert.ToBoolean, so
        // a numeric 0 gives false and any non-zero number gives true.
        object result = this.IsUserMemberOfFunction(user, group).ExecuteScalar();
        if (result == null || result == DBNull.Value)
        {
            return false;
        }

        return Convert.ToBoolean(result);
    }

    private DbCommandHelper IsUserMemberOfFunction(IUser user, IGroup group)
    {
        DbCommandHelper result;
        // If either the group name or the domain has a wildcard, both are converted to LIKE
        // patterns for the wildcard command. Otherwise the raw values go to the exact-match
        // command.
        if (LikePatternExtensions.HasWildcard(group.GroupName) || LikePatternExtensions.HasWildcard(group.Domain))
        {
            result = this.isUserMemberOfCommand;
            result.SetParameter(StringResolver.GetString(1705628102), LikePatternExtensions.ToLikePattern(group.GroupName));
            result.SetParameter(StringResolver.GetString(1705628073), LikePatternExtensions.ToLikePattern(group.Domain));
        }
        else
        {
            result = this.selectMembershipIdCommand;
            result.SetParameter(StringResolver.GetString(1705628102), group.GroupName);
            result.SetParameter(StringResolver.GetString(1705628073), group.Domain);
        }

        // The user parameters are set last, on whichever command was chosen. Both commands are
        // shared fields, so a returned helper holds only the latest call's values and calls must
        // not overlap.
        result.SetParameter(StringResolver.GetString(1705628151), user.UserName);
        result.SetParameter(StringResolver.GetString(1705628116), user.DomainName);

        return result;
    }   
}
