using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Ellavan.Spa.Common.Impersonation
{
	/// <summary>
	/// Logs an account on through advapi32 LogonUser and hands its token over.
	/// </summary>
	public static class ImpersonateHelper
	{
		private const int LogonInteractive = 2;
		private const int LogonProviderDefault = 0;

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

		/// <summary>
		/// Splits DOMAIN\user (or user@domain); a name with neither has an empty domain.
		/// </summary>
		public static void SplitDomain(string accountName, out string domain, out string userName)
		{
			accountName = accountName ?? string.Empty;
			int slash = accountName.IndexOf('\\');
			int at = accountName.IndexOf('@');
			if (slash >= 0)
			{
				domain = accountName.Substring(0, slash);
				userName = accountName.Substring(slash + 1);
			}
			else if (at >= 0)
			{
				domain = accountName.Substring(at + 1);
				userName = accountName.Substring(0, at);
			}
			else
			{
				domain = string.Empty;
				userName = accountName;
			}
		}

		/// <summary>
		/// Throws Win32Exception when the logon fails.
		/// </summary>
		public static ImpersonationToken CreateImpersonationToken(string userName, string domain, string password)
		{
			IntPtr token;
			if (!LogonUser(userName, domain, password, LogonInteractive, LogonProviderDefault, out token))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			return new ImpersonationToken(token);
		}
	}

	/// <summary>
	/// Runs the thread as the token's account until disposed.
	/// </summary>
	public sealed class ImpersonationContext : IDisposable
	{
		private WindowsImpersonationContext context;

		public ImpersonationContext(ImpersonationToken token)
		{
			if (token == null) throw new ArgumentNullException("token");
			context = WindowsIdentity.Impersonate(token.TokenHandle);
		}

		public void Dispose()
		{
			if (context != null)
			{
				context.Undo();
				context = null;
			}
		}
	}
}
