namespace SCMLib.Impersonation
{
	/// <summary>
	/// User name and password that are used to build impersonation contexts.
	/// </summary>
	public class LogonCredentials
	{
		private string user;
		private string pass;
		public LogonCredentials(string userName, string password)
		{
			user = userName;
			pass = password;
		}

		public string UserName
		{
			get
			{
				return user;
			}
			set
			{
				user = value;
			}
		}
		public string Password
		{
			get
			{
				return pass;
			}
		}
	}
}
