/*
 * Stores user group-membership data in a SQLite file and answers lookups against it. One
 * connection is opened lazily; on first open the file is created if missing and a schema script
 * runs. The file-name constructor prepares reusable commands that keep their parameters, and each
 * call re-binds those parameters. Membership reads build UserMembership3 objects carrying a
 * DatabaseMembershipStore over the same connection string. Group checks choose either an exact or
 * a pattern command depending on wildcards.
 */
using MembershipTracker.Common;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;

internal sealed class SqliteMembershipStore : DisposableObject, IMembershipStore
{
    /// <summary>
    /// Creates the connection, the connection-string builder, the commands and the data adapters.
    /// </summary>
    private readonly DbProviderFactory _providerFactory;
    private readonly string _fileName;

    private DbCommandHelper _getUserMembership;
    private DbCommandHelper _getMembership;
    private DbCommandHelper _getMemberUser;
    private readonly DbCommandHelper _getMemberUsers;

    /// <summary>
    /// Built once by GetConnectionString and then reused.
    /// </summary>
    private string _connectionString;

    /// <summary>
    /// The single connection shared by every prepared command and by the sessions this store opens.
    /// </summary>
    private DbConnection _connection;

    /// <summary>
    /// Stores the factory and file name only; the prepared commands are created by the file-name
    /// overload.
    /// </summary>
    public SqliteMembershipStore(DbProviderFactory providerFactory, string fileName)
    {
        this._providerFactory = providerFactory;
        this._fileName = fileName;
    }

    public SqliteMembershipStore(string fileName) : this(SQLiteFactory.Instance, fileName)
    {
        // After the first call, OpenConnection returns the same connection, so all prepared
        // commands share it. The first call also creates the file and runs the schema script.
        this._getUserMembership = new DbCommandHelper(OpenConnection(), SQLiteStatements.InsertMembership);
        this._getUserMembership.AddParameter("userName", DbType.String);
        this._getUserMembership.AddParameter("domainName", DbType.String);

        this._getMembership = new DbCommandHelper(OpenConnection(), SQLiteStatements.GetMembershipById);
        this._getMembership.AddParameter("id", DbType.Guid);

        this._getMemberUser = new DbCommandHelper(OpenConnection(), SQLiteStatements.GetMemberUser);
        this._getMemberUser.AddParameter("userName", DbType.String);
        this._getMemberUser.AddParameter("domainName", DbType.String);
        this._getMemberUser.AddParameter("groupName", DbType.String);
        this._getMemberUser.AddParameter("groupDomain", DbType.String);

        // A backslash is formatted into the statement's placeholder before the command is
        // prepared. GetConnectionStatement uses this command when wildcards are present.
        this._getMemberUsers = new DbCommandHelper(OpenConnection(), string.Format(SQLiteStatements.GetMemberUsers, '\\'));
        this._getMemberUsers.AddParameter("userName", DbType.String);
        this._getMemberUsers.AddParameter("domainName", DbType.String);
        this._getMemberUsers.AddParameter("groupName", DbType.String);
        this._getMemberUsers.AddParameter("groupDomain", DbType.String);
    }

    private string GetConnectionString()
    {
        if (this._connectionString == null)
        {
            var connectionStringBuilder = this._providerFactory.CreateConnectionStringBuilder();
            if (connectionStringBuilder == null)
                throw new InvalidOperationException("Failed to create the connection string builder.");

            connectionStringBuilder.Add("Data Source", this._fileName);
            // These options control how Guid and DateTime columns are stored and read (binary
            // GUIDs, UTC kinds). Data already in the file depends on them staying the same.
            connectionStringBuilder.Add("BinaryGUID", true);
            connectionStringBuilder.Add("DateTimeKind", DateTimeKind.Utc);

            this._connectionString = connectionStringBuilder.ConnectionString;
        }

        return this._connectionString;
    }

    private DbConnection OpenConnection()
    {
        if (this._connection == null)
        {
            if (!File.Exists(this._fileName))
                SQLiteConnection.CreateFile(this._fileName);

            this._connection = this._providerFactory.CreateConnection();
            if (this._connection == null)
                throw new InvalidOperationException("Failed to create the connection.");

            this._connection.ConnectionString = GetConnectionString();

            // The connection must be open before the schema script below can run.
            this._connection.Open();
            // _connection is already assigned at this point, so the OpenConnection call inside the
            // script runner returns it instead of recursing.
            InitializeAndMigrateDataStoreIfRequired();
        }
        return this._connection;
    }

    private void InitializeAndMigrateDataStoreIfRequired()
    {
        SqliteHelper.ExecuteNonQuery(OpenConnection(), MessageResources.GetString05());
    }

    public IUserMembership GetMembership(IUser user)
    {
        IUserMembership membership = null;

        // The command object is shared by every call on this instance, and its parameter values
        // are overwritten on each call.
        this._getUserMembership.SetParameter("userName", user.UserName);
        this._getUserMembership.SetParameter("domainName", user.DomainName);
        using (var reader = this._getUserMembership.ExecuteReader())
        {
            while (reader.Read())
            {
                // Only the first row builds the membership; later rows are read and ignored. The
                // user keeps the caller's name and domain, and the middle field comes from column
                // 1.
                if (membership == null)
                {
                    membership = new UserMembership3(reader.GetGuid(0), new User(user.UserName, reader.GetString(1), user.DomainName), reader.GetDateTime(2), new DatabaseMembershipStore(this._providerFactory, GetConnectionString()));
                }
            }
        }
        // Null when no row matches.
        return membership;
    }

    public IUserMembership GetMembership(Guid id)
    {
        IUserMembership membership = null;
        this._getMembership.SetParameter("id", id);
        using (var reader = this._getMembership.ExecuteReader())
        {
            if (reader.Read())
            {
                // Columns are read by position: 0 is the id, 1 to 3 are the user fields, 4 is the
                // date.
                membership = new UserMembership3(reader.GetGuid(0), new User(reader.GetString(1), reader.GetString(2), reader.GetString(3)), reader.GetDateTime(4), new DatabaseMembershipStore(this._providerFactory, GetConnectionString()));
            }
        }
        return membership;
    }

    public IMembershipSession OpenSession()
    {
        // The writer uses the store's own connection, which ReleaseUnManagedResources disposes, so
        // the writer cannot be used after that.
        return new MembershipWriter(OpenConnection());
    }

    /// <summary>
    /// Each field is nulled after disposal, so a second release skips what is already gone.
    /// </summary>
    protected override void ReleaseUnManagedResources()
    {
        if (this._getUserMembership != null)
        {
            this._getUserMembership.Dispose();
            this._getUserMembership = null;
        }

        if (this._getMembership != null)
        {
            this._getMembership.Dispose();
            this._getMembership = null;
        }

        if (this._getMemberUser != null)
        {
            this._getMemberUser.Dispose();
            this._getMemberUser = null;
        }

        if (this._connection != null)
        {
            this._connection.Dispose();
            this._connection = null;
        }

        base.ReleaseUnManagedResources();
    }

    public void ClearAll()
    {
        // The delete runs in a committed transaction. VACUUM runs afterwards outside it, because
        // SQLite rejects VACUUM inside a transaction.
        using (var tr = OpenConnection().BeginTransaction())
        {
            SqliteHelper.ExecuteNonQuery(OpenConnection(), SQLiteStatements.DeleteInsertedMemberships);
            tr.Commit();
        }

        SqliteHelper.ExecuteNonQuery(OpenConnection(), SQLiteStatements.Vacuum);
    }

    public DataTable QueryTable(string tableName)
    {
        // The name is formatted into SQL text rather than bound, so only letters, digits and
        // underscores pass. For example, user_groups passes and users;drop throws.
        if (!string.IsNullOrEmpty(tableName) && !tableName.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
            throw new ArgumentException("Invalid table name.", nameof(tableName));

        var query = string.Format(SQLiteStatements.RemoteQueryFormat, tableName);

        DbDataAdapter dataAdapter = null;

        using (var cmd = this._providerFactory.CreateCommand())
        {
            dataAdapter = this._providerFactory.CreateDataAdapter();

            try
            {
                cmd.CommandText = query;
                cmd.Connection = OpenConnection();

                dataAdapter.SelectCommand = cmd;

                var ds = new DataSet();
                // Filling under tableName gives the resulting DataTable that name, so it can be
                // fetched back from the DataSet below.
                dataAdapter.Fill(ds, tableName);

                return ds.Tables[tableName];
            }
            finally
            {
                // The adapter is disposed here and the command by the using block.
                if (dataAdapter != null)
                    dataAdapter.Dispose();
            }
        }
    }

    public bool IsInGroup(IUser user, IGroup group)
    {
        object result = GetConnectionStatement(user, group).ExecuteScalar();

        // No row or a NULL counts as not a member; any other value, such as 1 or 0, is converted
        // to bool.
        if (result == null || result == DBNull.Value)
            return false;

        return Convert.ToBoolean(result);
    }

    private DbCommandHelper GetConnectionStatement(IUser user, IGroup group)
    {
        DbCommandHelper access;

        // A wildcard in either the group name or the domain switches both parameters to LIKE
        // patterns, so an exact part also goes through ToLikePattern.
        if (LikePatternExtensions.HasWildcard(group.GroupName) || LikePatternExtensions.HasWildcard(group.Domain))
        {
            access = this._getMemberUsers;
            access.SetParameter("groupName", LikePatternExtensions.ToLikePattern(group.GroupName));
            access.SetParameter("groupDomain", LikePatternExtensions.ToLikePattern(group.Domain));
        }
        else
        {
            access = this._getMemberUser;
            access.SetParameter("groupName", group.GroupName);
            access.SetParameter("groupDomain", group.Domain);
        }

        // The user parameters are bound the same way for both commands.
        access.SetParameter("userName", user.UserName);
        access.SetParameter("domainName", user.DomainName);

        return access;
    }

    public bool HasMatchingRecord(string query)
    {
        // Hands the query to SqliteDatabaseInitializer and returns its result for the open
        // connection.
        var initializer = new SqliteDatabaseInitializer(query);
        return initializer.InitializeDatabase(OpenConnection());
    }
}
