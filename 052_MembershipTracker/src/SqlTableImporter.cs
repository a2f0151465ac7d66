/*
 * Copies two tables from the membership store into SQL Server inside one transaction. Each run
 * bulk-copies the data into two staging tables named with a GUID suffix, runs two resource-held
 * statements over both staging names, then runs a statement on each staging table and commits. An
 * exception before Commit leaves the transaction uncommitted, and disposing it rolls the work
 * back. One lazily opened connection serves every command and the bulk copy.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MembershipTracker.Data;

internal sealed class SqlTableImporter : IRefreshable, IDisposable
{
	private readonly SQLDBConnectionSettings Settings;

	private readonly IMembershipStore IDP;

	private SqlConnection m_Connection;

	/// <summary>
	/// Names are fixed when the object is built, so repeated Refresh calls on one instance reuse
	/// the same staging names.
	/// </summary>
	private readonly string outputUsers = ComposeOutputTableName(StringResolver.GetString(1705627066));

	private readonly string outputTrackedUsers = ComposeOutputTableName(StringResolver.GetString(1705627029));

	public SqlTableImporter(IMembershipStore idataProcessor, SQLDBConnectionSettings settings)
	{
		IDP = idataProcessor;
		Settings = settings;
	}

	private SqlConnection OpenConnection()
	{
		if (m_Connection == null)
		{
			m_Connection = new SqlConnection(Settings.ConnectionString);
			m_Connection.Open();
		}
		return m_Connection;
	}

	public void Refresh()
	{
		// Every command below is enlisted in this transaction; SqlClient rejects commands on a
		// connection with a pending local transaction that lack it.
		using (SqlTransaction sqlTransaction = OpenConnection().BeginTransaction())
		{
			CleanTable(sqlTransaction);
			PushData(sqlTransaction, StringResolver.GetString(1705627066), outputUsers);
			PushData(sqlTransaction, StringResolver.GetString(1705627029), outputTrackedUsers);
			// Runs only after both bulk copies, so it sees the staged rows.
			CleanTrackTable(sqlTransaction);
			CleanRawTable(sqlTransaction, outputTrackedUsers);
			CleanRawTable(sqlTransaction, outputUsers);
			sqlTransaction.Commit();
		}
	}

	private void CleanTable(SqlTransaction transaction)
	{
		using (SqlCommand sqlCommand = OpenConnection().CreateCommand())
		{
			sqlCommand.CommandTimeout = Settings.CommandTimeout;
			sqlCommand.Transaction = transaction;
			sqlCommand.CommandText = string.Format(MessageResources.GetString07(), outputUsers, outputTrackedUsers);
			sqlCommand.CommandType = CommandType.Text;
			sqlCommand.ExecuteNonQuery();
		}
	}

	private void CleanTrackTable(SqlTransaction transaction)
	{
		using (SqlCommand sqlCommand = OpenConnection().CreateCommand())
		{
			sqlCommand.CommandTimeout = Settings.CommandTimeout;
			sqlCommand.Transaction = transaction;
			sqlCommand.CommandText = string.Format(MessageResources.GetString03(), outputUsers, outputTrackedUsers);
			sqlCommand.CommandType = CommandType.Text;
			sqlCommand.ExecuteNonQuery();
		}
	}

	private static string ComposeOutputTableName(string tableName)
	{
		Guid guid = Guid.NewGuid();
		// The GUID's hyphens become underscores, so 0f8fad5b-d9cb-469f-a165-70867728950e becomes
		// 0f8fad5b_d9cb_469f_a165_70867728950e before being formatted with the table name.
		return string.Format(StringResolver.GetString(1705626741), tableName, guid.ToString().Replace('-', '_'));
	}

	private void CleanRawTable(SqlTransaction transaction, string outputTableName)
	{
		using (SqlCommand sqlCommand = OpenConnection().CreateCommand())
		{
			sqlCommand.CommandTimeout = Settings.CommandTimeout;
			sqlCommand.Transaction = transaction;
			sqlCommand.CommandText = string.Format(StringResolver.GetString(1705626727), outputTableName);
			sqlCommand.CommandType = CommandType.Text;
			sqlCommand.ExecuteNonQuery();
		}
	}

	private void PushData(SqlTransaction transaction, string tableName, string outputTableName)
	{
		DataTable usersTable = IDP.QueryTable(tableName);
		BulkCopy(transaction, usersTable, outputTableName);
	}

	public void BulkCopy(SqlTransaction transaction, DataTable dataTable, string dbtable)
	{
		// Uses the shared connection and open transaction, so copied rows are discarded if a later
		// step fails.
		using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(OpenConnection(), SqlBulkCopyOptions.Default, transaction))
		{
			sqlBulkCopy.BulkCopyTimeout = Settings.CommandTimeout;
			sqlBulkCopy.DestinationTableName = dbtable;
			sqlBulkCopy.WriteToServer(dataTable);
		}
	}

	public void Dispose()
	{
		if (m_Connection != null)
		{
			m_Connection.Dispose();
		}
	}
}
