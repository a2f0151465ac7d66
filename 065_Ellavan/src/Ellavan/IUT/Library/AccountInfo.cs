using System;

namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Encapsulates account credentials information
	/// </summary>
	public class AccountInfo
	{
		/// <summary>
		/// Gets or sets user name
		/// </summary>
		public String UserName;

		/// <summary>
		/// Gets or sets user password
		/// </summary>
		public String Password;
	}
}
