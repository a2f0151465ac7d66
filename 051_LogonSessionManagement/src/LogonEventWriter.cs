/*
 * Writes logon rows into the LogonSessions table within a transaction: the constructor begins one
 * and prepares an insert plus a second command, WriteLogonEvent and Write fill the insert's
 * parameters and run it, and Flush runs the second command, commits and begins a fresh
 * transaction. Disposal commits the open transaction if any earlier Flush committed, otherwise
 * rolls it back.
 */
using LogonSessionManagement.Common;
using System;
using System.Data;
using System.Data.Common;


internal sealed class LogonEventWriter : DisposableObject, IEventLogWriter
{
	private readonly DbConnection _conn;
	private DbTransaction transaction;
	private readonly DbCommand cmdInsert;
	private readonly DbCommand cmdUpdate;
	/// <summary>
	/// Set once a Flush commit succeeds and never cleared; it decides whether disposal commits or
	/// rolls back the last transaction.
	/// </summary>
	private bool b_commit = false;

	public LogonEventWriter(DbConnection conn)
	{
		this._conn = conn;

		this.transaction = this._conn.BeginTransaction();

		this.cmdInsert = BuildDbCommand_Insert(conn);
		this.cmdInsert.Prepare();

		this.cmdUpdate = BuildDbCommand_Update(conn);
		this.cmdUpdate.Prepare();
	}

	private static DbCommand BuildDbCommand_Update(DbConnection conn)
	{
		DbCommand cmd = conn.CreateCommand();
		// The command text comes from LocalizedMessages.GetWarningMessage; Flush runs this command
		// before each commit.
		cmd.CommandText = LocalizedMessages.GetWarningMessage();

		return cmd;
	}

	private static DbCommand BuildDbCommand_Insert(DbConnection conn)
	{
		DbCommand cmd = conn.CreateCommand();
		cmd.CommandText = @"
			insert into [LogonSessions](
				[LogonType]
				,[LogonTime]
				,[LogonID]
				,[UserAccount]
				,[UserDomain]
				,[SID]
				,[UserName]
				,[ComputerName]
				,[MAC]
			)values(
				@LogonType
				, @LogonTime
				, @LogonID
				, @UserAccount
				, @UserDomain
				, @SID
				, @UserName
				, @ComputerName
				, @MAC
			);
		";
		// The write methods assign values by name, so each name here must match its placeholder in
		// the SQL text above.
		cmd.Parameters.Add(BuildDbParameter(cmd, "@LogonType", DbType.Int16));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@LogonTime", DbType.DateTime));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@LogonID", DbType.Int64));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@UserAccount", DbType.String));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@UserDomain", DbType.String));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@SID", DbType.String));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@UserName", DbType.String));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@ComputerName", DbType.String));
		cmd.Parameters.Add(BuildDbParameter(cmd, "@MAC", DbType.String));

		return cmd;
	}

	private static DbParameter BuildDbParameter(DbCommand cmd, string name, DbType type)
	{
		DbParameter param = cmd.CreateParameter();
		param.ParameterName = name;
		param.DbType = type;

		return param;
	}



	public void WriteLogonEvent(ILogonEvent rec)
	{
		// LogonType gets the constant 0 here and 1 in Write, so the column records which method
		// wrote the row, not the event's logon type.
		this.cmdInsert.Parameters["@LogonType"].Value = 0;
		this.cmdInsert.Parameters["@LogonTime"].Value = rec.GetTimeWritten();
		this.cmdInsert.Parameters["@LogonID"].Value = rec.GetLogonInfo().LogonID;
		this.cmdInsert.Parameters["@UserAccount"].Value = rec.GetUserInfo().UserAccount;
		this.cmdInsert.Parameters["@UserDomain"].Value = rec.GetUserInfo().UserDomain;
		this.cmdInsert.Parameters["@SID"].Value = rec.GetUserInfo().SID;
		// UserName receives the computer name, while ComputerName and MAC come from the event's
		// network source.
		this.cmdInsert.Parameters["@UserName"].Value = rec.GetComputerName();
		cmdInsert.Parameters["@ComputerName"].Value = rec.GetNetworkSource().FromAddress;
		cmdInsert.Parameters["@MAC"].Value = rec.GetNetworkSource().MAC;
		this.cmdInsert.ExecuteNonQuery();
	}

	public void Write(EventRecord rec)
	{
		this.cmdInsert.Parameters["@LogonType"].Value = 1;
		this.cmdInsert.Parameters["@LogonTime"].Value = rec.GetTimeWritten();
		this.cmdInsert.Parameters["@LogonID"].Value = rec.GetLogonInfo().LogonID;
		this.cmdInsert.Parameters["@UserAccount"].Value = rec.GetUserInfo().UserAccount;
		this.cmdInsert.Parameters["@UserDomain"].Value = rec.GetUserInfo().UserDomain;
		this.cmdInsert.Parameters["@SID"].Value = rec.GetUserInfo().SID;
		this.cmdInsert.Parameters["@UserName"].Value = rec.GetComputerName();
		// Write reads no network source, so ComputerName and MAC are set to null.
		cmdInsert.Parameters["@ComputerName"].Value = null;
		cmdInsert.Parameters["@MAC"].Value = null;
		this.cmdInsert.ExecuteNonQuery();
	}
	public void Flush()
	{
		this.cmdUpdate.ExecuteNonQuery();

		try
		{
			this.transaction.Commit();
			this.transaction.Dispose();

			this.b_commit = true;
			// A new transaction is begun right after the commit so later writes and disposal still
			// have one to finish.
			this.transaction = this._conn.BeginTransaction();
		}
		catch
		{
			// If Commit fails, the transaction is rolled back and the exception rethrown; b_commit
			// keeps its earlier value.
			this.transaction.Rollback();
			throw;
		}
	}

	protected override void ReleaseManagedResources()
	{
		this.cmdInsert.Dispose();
		this.cmdUpdate.Dispose();

		if (this.b_commit)
			this.transaction.Commit();
		else
			this.transaction.Rollback();

		this.transaction.Dispose();

		base.ReleaseManagedResources();
	}
}
