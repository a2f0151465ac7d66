/*
 * Opens one SQLite connection to a file on first request, creating the file if it is absent and
 * running a schema command, then keeps that connection until disposal.
 */
using System.Diagnostics;
using System.Data.Common;
using System.IO;
using System.Data.SQLite;
using LogonSessionManagement.Common;


internal sealed class SqliteDatabase : DisposableObject
{
	private string dbfile;
	private DbConnection _conn;

	public readonly DbHelper Factory = new DbHelper(System.Data.SQLite.SQLiteFactory.Instance);

	public SqliteDatabase(string dbfile)
	{
		this.dbfile = dbfile;
	}

	public DbConnection GetConnection()
	{
		if (this._conn == null)
		{
			this._conn = new SQLiteConnection(this.Factory.BuildConnectionString(dbfile));
			this._conn.Open();
			// create_schema calls GetConnection again; _conn is already set by then, so that call
			// returns it instead of recursing.
			this.createDatabase();
		}

		return this._conn;
	}

	private void createDatabase()
	{
		if (!File.Exists(dbfile))
		{
			Trace.TraceInformation("Create SQLite database file '{0}'.", dbfile);

			// Create an empty database file
			SQLiteConnection.CreateFile(dbfile);
		}
		else
		{
			long dbFileSize = 0;

			// A failure while reading the size is swallowed, and the logged size stays 0.
			try
			{
				dbFileSize = new FileInfo(dbfile).Length;
			}
			catch
			{
			}

			Trace.TraceInformation("SQLite database file size is '{0}' bytes.", dbFileSize);
		}

		this.create_schema();
	}

	private void create_schema()
	{
		this.Factory.ExecuteNonQuery(this.GetConnection(), LocalizedMessages.GetErrorMessage());
	}
	protected override void ReleaseUnManagedResources()
	{
		if (this._conn != null)
		{
			this._conn.Dispose();
			// Cleared after disposal, so a later GetConnection would open a new connection.
			this._conn = null;
		}
		base.ReleaseUnManagedResources();
	}
}
