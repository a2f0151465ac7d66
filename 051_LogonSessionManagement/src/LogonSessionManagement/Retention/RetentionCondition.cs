/*
 * Immutable pair of a cutoff date and a session type, passed in sequences to the retention code in
 * LogonSessionStorage. Both values are set once in the constructor through private setters and are
 * exposed read-only.
 */
using System;
using LogonSessionManagement.Interfaces.LogonSession;

namespace LogonSessionManagement.Retention
{
	public class RetentionCondition
	{
		private DateTime _RetentionDate;
		private global::LogonSessionManagement.Interfaces.LogonSession.SessionType _Type;

		public RetentionCondition(DateTime retentionDate, SessionType type)
			: base()
		{
			this.SetRetentionDate(retentionDate);
			this.SetType(type);
		}
		
		public DateTime RetentionDate
		{
			get { return this._RetentionDate; }
		}
		
		public global::LogonSessionManagement.Interfaces.LogonSession.SessionType Type
		{
			get { return this._Type; }
		}

		private void SetRetentionDate(DateTime retentionDate)
		{
			this._RetentionDate = retentionDate;
		}

		private void SetType(global::LogonSessionManagement.Interfaces.LogonSession.SessionType type)
		{
			this._Type = type;
		}
	}
}
