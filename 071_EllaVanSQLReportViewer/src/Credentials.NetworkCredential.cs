using System;
using System.Net;

namespace EllaVan.SQLReportViewer
{
	public partial class Credentials
	{
		/// <summary>
		/// The held name and password, for every address and scheme.
		/// </summary>
		public NetworkCredential GetCredential(Uri uri, string authType)
		{
			return new NetworkCredential(UserName, Password);
		}
	}
}
