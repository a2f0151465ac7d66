/*
 * Describes which sessions to look up: optional computer, user, domain, logon ID and session type
 * filters, plus a time period that every constructor sets. The period is fixed at construction,
 * either as a since–until pair or as a single instant stored as a range whose start and end are
 * equal. It is read back only through the internal GetDateRange.
 */
using System;

namespace LogonSessionManagement.Interfaces.LogonSession
{
	public class SessionQuery
	{
		private string _Computer;
		private string _UserName;
		private string _UserDomain;
		/// <summary>
		/// Nullable, so a query can leave the logon ID and session type unset.
		/// </summary>
		private global::System.Nullable<long> _LogonID;
		private global::System.Nullable<global::LogonSessionManagement.Interfaces.LogonSession.SessionType> _SessionType;
		private global::DateRange _TimePeriod;

		public string Computer
		{
			get { return this._Computer; }
			set { this._Computer = value; }
		}
		
		public string UserName
		{
			get { return this._UserName; }
			set { this._UserName = value; }
		}
		
		public string UserDomain
		{
			get { return this._UserDomain; }
			set { this._UserDomain = value; }
		}
		
		public global::System.Nullable<long> LogonID
		{
			get { return this._LogonID; }
			set { this._LogonID = value; }
		}
		
		public global::System.Nullable<global::LogonSessionManagement.Interfaces.LogonSession.SessionType> SessionType
		{
			get { return this._SessionType; }
			set { this._SessionType = value; }
		}

		public SessionQuery(DateTime sessionDateSince, DateTime sessionDateUntil)
		{
			this.SetTimePeriod(new global::DateRange(sessionDateSince, sessionDateUntil));
		}

		public SessionQuery(DateTime searchAt)
		{
			this.SetTimePeriod(new global::DateRange(searchAt, searchAt));
		}

		internal global::DateRange GetDateRange()
		{
			return this._TimePeriod;
		}

		private void SetTimePeriod(global::DateRange timePeriod)
		{
			this._TimePeriod = timePeriod;
		}
	}
}
