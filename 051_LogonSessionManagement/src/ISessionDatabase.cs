/*
 * Session store contract: query sessions, apply retention by date or by conditions, and wrap work
 * between BeginTransaction2 and EndTransaction.
 */
using System;
using System.Collections.Generic;
using LogonSessionManagement.Interfaces.LogonSession;
using LogonSessionManagement.Retention;

internal interface ISessionDatabase
{
	IEnumerable<IUserLogonSession> GetSessions(SessionQuery query);
	void ApplyRetention(DateTime date, SessionType type);
	void ApplyRetention(IEnumerable<RetentionCondition> conditions);
	void BeginTransaction2();
	void EndTransaction(bool success);
}
