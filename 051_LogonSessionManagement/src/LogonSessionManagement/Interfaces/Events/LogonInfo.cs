/*
 * Plain holder for one logon's LogonType and 64-bit LogonID, both settable without checks.
 */
namespace LogonSessionManagement.Interfaces.Events
{
	public class LogonInfo
	{
		private global::LogonSessionManagement.Interfaces.Events.LogonType _LogonType;
		private long _LogonID;

		public global::LogonSessionManagement.Interfaces.Events.LogonType LogonType
		{
			get { return this._LogonType; }
			set { this._LogonType = value; }
		}
		
		public long LogonID
		{
			get { return this._LogonID; }
			set { this._LogonID = value; }
		}
	}
}
