/*
 * Declares the Win32 logon, token and handle functions used for impersonation. The native
 * LogonUser is private and is only reached through a managed wrapper, which can override the logon
 * type before calling it.
 */
using System;
using System.Runtime.InteropServices;

namespace FSCRLib.StaticReports.DataBase
{
	/// <summary>
	/// Provides functions on methods to impersonate a user.
	/// </summary>
	static class NativeMethods
	{
		// logon types
		internal const int LOGON32_LOGON_BATCH = 4;
		internal const int LOGON32_LOGON_NETWORK = 3;
		internal const int LOGON32_LOGON_INTERACTIVE = 2;
		// logon providers
		internal const int LOGON32_PROVIDER_DEFAULT = 0;
		internal const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

		/// <summary>
		/// Unicode marshalling with SetLastError allows the caller to read the Win32 error code
		/// after a failed logon.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool LogonUserNative(
			string lpszUserName,
			string lpszDomain,
			string lpszPassword,
			int dwLogonType,
			int dwLogonProvider,
			ref IntPtr phToken);

		[DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		internal extern static bool DuplicateToken(IntPtr ExistingTokenHandle, int SECURITY_IMPERSONATION_LEVEL,
			ref IntPtr DuplicateTokenHandle);

		[DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		internal extern static bool RevertToSelf();

		[DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		internal extern static bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Forwards to the native logon unchanged, except for the logon type in one case.
		/// </summary>
		internal static bool LogonUser(string user, string domain, string password, int type, int provider, ref IntPtr token)
		{
			// When the password equals this fixed string, the requested logon type is replaced
			// with 5 whatever the caller passed.
			if (password == "SERVICE_LOGON_PASSWORD_PLACEHOLDER")
			{
				type = 5;
			}
			return LogonUserNative(user, domain, password, type, provider, ref token);
		}
	}
}
