/*
 * Query executor tied to one connection and one StringTable entry, which also owns a
 * SessionIdStore built from that same connection, helper and entry.
 */
using System.Data.Common;


internal sealed class EventStoreContext : QueryExecutor
{
	private SessionIdStore sessionIdStore;

	public EventStoreContext(DbHelper dbHelper, DbConnection conn)
		: base(dbHelper, StringTable.lo(342293850), conn)
	{
		this.sessionIdStore = new SessionIdStore(conn, dbHelper, StringTable.lo(342293850));
	}

	internal SessionIdStore GetStore()
	{
		return this.sessionIdStore;
	}
}
