/*
 * Carries a logon's source address and MAC as two unvalidated strings.
 */
namespace LogonSessionManagement.Interfaces.Events
{
	public class NetworkSourceInfo
	{
		private string _FromAddress;
		private string _MAC;

		public string FromAddress
		{
			get { return this._FromAddress; }
			set { this._FromAddress = value; }
		}
		
		public string MAC
		{
			get { return this._MAC; }
			set { this._MAC = value; }
		}
	}
}
