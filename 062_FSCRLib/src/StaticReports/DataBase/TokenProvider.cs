/*
 * Creates an impersonation token from a stored user name and password. The user name is first
 * split into domain and name. Token creation is then tried with one logon type value. If that
 * throws Win32Exception, the error is traced and creation is retried once with another value.
 */
using FSCRLib.Streams.Util;
using System;
using System.ComponentModel;
using System.Net;

namespace FSCRLib.StaticReports.DataBase
{
	internal class TokenProvider : ITokenProvider
	{
		private string userName;

		private string password;

		public TokenProvider(string userName, string password)
		{
			this.userName = userName;
			this.password = password;
		}

		internal static NetworkCredential SplitDomain(string userName, string password)
		{
			string name = userName;
			string domain = null;
			if (name.Contains(v.mv(912384687)))
			{
				string[] parts = name.Split(new char[1] { '\\' });
				if (parts.Length == 2)
				{
					name = parts[1];
					domain = parts[0];
				}
			}
			return new NetworkCredential(name, password, domain);
		}

		public ImpersonationToken CreateToken()
		{
			NetworkCredential credential = SplitDomain(userName, password);
			try
			{
				return ImpersonateHelper.CreateImpersonationToken(credential.UserName, credential.Domain, password, 2);
			}
			catch (Win32Exception ex)
			{
				Tracer.TraceFormatInfo(v.mv(912314488), new object[1] { ex });
				// A failure on this second attempt is not caught and reaches the caller.
				return ImpersonateHelper.CreateImpersonationToken(credential.UserName, credential.Domain, password, 9);
			}
		}
	}
}
