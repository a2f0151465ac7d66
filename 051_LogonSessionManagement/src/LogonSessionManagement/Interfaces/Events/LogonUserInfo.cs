/*
 * Plain holder for the user behind a logon: SID, account name and domain as separate strings,
 * stored without validation.
 */
namespace LogonSessionManagement.Interfaces.Events
{
	public class LogonUserInfo
	{
		private string _SID;

		private string _UserAccount;
		private string _UserDomain;

		public string SID
		{
			get { return this._SID; }
			set { this._SID = value; }
		}
		
		public string UserAccount
		{
			get { return this._UserAccount; }
			set { this._UserAccount = value; }
		}
		
		public string UserDomain
		{
			get { return this._UserDomain; }
			set { this._UserDomain = value; }
		}
	}
}
