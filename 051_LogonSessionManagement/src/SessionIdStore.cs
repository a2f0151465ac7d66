/*
 * Reads and writes one numeric session ID kept under this instance's name, using a DbHelper on the
 * given connection. SetSessionId first runs an update, and only when that affects zero rows does
 * it run a second statement with the same two parameters.
 */
using System;
using System.Data.Common;

internal sealed class SessionIdStore
{
  private DbConnection m_connection;
  private DbHelper m_helper;
  private string m_name;

  public SessionIdStore(DbConnection connection, DbHelper helper, string name)
  {
    this.m_connection = connection;
    this.m_helper = helper;
    this.m_name = name;
  }

  internal long GetSessionId()
  {
    DbParameter nameParameter = this.m_helper.CreateParameter(StringTable.lo(342294192), (object) this.m_name);
    // A null scalar converts to 0, while a DBNull result makes Convert.ToInt64 throw.
    return Convert.ToInt64(this.m_helper.ExecuteScalar(this.m_connection, StringTable.lo(342294149), new DbParameter[1]
    {
      nameParameter
    }));
  }

  internal void SetSessionId(long sessionId)
  {
    DbParameter nameParameter = this.m_helper.CreateParameter(StringTable.lo(342294192), (object) this.m_name);
    DbParameter idParameter = this.m_helper.CreateParameter(StringTable.lo(342294220), (object) sessionId);
    // A nonzero affected-row count means the named row already held a value, so the second
    // statement is skipped.
    if (this.m_helper.ExecuteNonQuery(this.m_connection, StringTable.lo(342294208), new DbParameter[2]
    {
      idParameter,
      nameParameter
    }) != 0)
      return;
    this.m_helper.ExecuteNonQuery(this.m_connection, StringTable.lo(342293791), new DbParameter[2]
    {
      nameParameter,
      idParameter
    });
  }
}
