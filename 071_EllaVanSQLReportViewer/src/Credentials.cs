/*
 * Holds a user name and password pair as mutable properties, typed as ICredentials so it can be
 * passed where network credentials are expected.
 */
namespace EllaVan.SQLReportViewer
{
	public partial class Credentials : System.Net.ICredentials
	{
		private string _userName;
        private string _password;

		public Credentials(string userName, string password)
		{
			this._userName=userName;
            this._password=password;
		}
		public string UserName
		{
			get{return _userName;}
			set{this._userName=value;}
		}
		public string Password
		{
			get{return _password;}
			set{this._password=value;}
		}
		
	}
}
