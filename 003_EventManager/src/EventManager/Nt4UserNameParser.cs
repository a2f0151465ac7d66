namespace EventManager
{
	/// <summary>
	/// Splits a user name into domain and user name, leaving UPN-style names whole.
	/// </summary>
	public class Nt4UserNameParser : UserNameParser
	{
		protected override void OnParse(string userName)
		{
			if (UpnUserNameParser.HasUpnFormat(userName))
			{
				// That is not NT4 format either
				// Just save it as is and store empty domain
				Domain   = null;
				UserName = userName;
			}
			else
			{
				// Index 0 is taken as the domain and index 1 as the user name.
				string[] fullUserName = InternalParse(userName);
				
				UserName = fullUserName[1];
				Domain   = fullUserName[0];
			}
		}

		private static readonly char s_SeparatorChar = '\\';
	}
}
