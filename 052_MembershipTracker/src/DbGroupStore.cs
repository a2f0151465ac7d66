/*
 * Reads a user's group memberships from a database through one lazily opened connection and one
 * reused parameterized command. Both are created on the first GetUserGroups call and kept until
 * disposal, so every lookup shares them, and each call rebinds the user id parameter before
 * executing. ReleaseUnManagedResources disposes the command before the connection and clears both
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MembershipTracker.Common;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;

internal sealed class DbGroupStore : DisposableObject, IGroupListQuery, IDisposable
{
	private readonly DbProviderFactory factory;

	private readonly string connectionString;

	private DbCommandHelper sqlroCmd;

	private DbConnection Connection;

	/// <summary>
	/// Query text for the shared command; it is read only when that command is first built.
	/// </summary>
	private string sqlReadGroupMembership = StringResolver.GetString(1705629316);

	public DbGroupStore(DbProviderFactory factory, string connectionString)
	{
		this.factory = factory;
		this.connectionString = connectionString;
	}

	private DbCommandHelper GetReadOnlySharedSqlCommand()
	{
		// Built once with its Guid parameter; later calls reuse the same command and only set the
		// parameter's value.
		if (sqlroCmd == null)
		{
			sqlroCmd = new DbCommandHelper(GetConnection(), sqlReadGroupMembership);
			sqlroCmd.AddParameter(StringResolver.GetString(1705627956), DbType.Guid);
		}
		return sqlroCmd;
	}

	private DbConnection GetConnection()
	{
		if (Connection == null)
		{
			Connection = factory.CreateConnection();
			Connection.ConnectionString = connectionString;
			Connection.Open();
		}
		return Connection;
	}

	public IList<IGroup2> GetUserGroups(Guid userId)
	{
		List<IGroup2> list = new List<IGroup2>();
		GetReadOnlySharedSqlCommand().SetParameter(StringResolver.GetString(1705627956), userId);
		using (DbDataReader dataReader = GetReadOnlySharedSqlCommand().ExecuteReader())
		{
			while (dataReader.Read())
			{
				// Each row becomes a Group from its first three columns, read as strings in column
				// order.
				list.Add(new Group(dataReader.GetString(0), dataReader.GetString(1), dataReader.GetString(2)));
			}
		}
		return list;
	}

	protected override void ReleaseUnManagedResources()
	{
		if (sqlroCmd != null)
		{
			sqlroCmd.Dispose();
			sqlroCmd = null;
		}
		if (Connection != null)
		{
			Connection.Dispose();
			Connection = null;
		}
		base.ReleaseUnManagedResources();
	}
}
