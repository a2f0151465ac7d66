using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ELMLib.Impersonation;

namespace Ellavan.IUT.Library
{
    /// <summary>
    /// Logs a user on through advapi32 LogonUser and hands the token over as an AccessToken.
    /// </summary>
    public static class ImpersonateHelper
    {
        private const int LogonProviderWinNT50 = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        /// <summary>
        /// Throws Win32Exception when the logon fails.
        /// </summary>
        internal static AccessToken tk(string userName, string domain, string password, int logonType)
        {
            IntPtr token;
            if (!LogonUser(userName, domain, password, logonType, LogonProviderWinNT50, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return new AccessToken(token);
        }

        /// <summary>
        /// Runs the thread as the user (logonType 9: new credentials for the network only) until
        /// UnImpersonate.
        /// </summary>
        public static ImpersonationContext Impersonate(string userName, string domain, string password, int logonType)
        {
            return new ImpersonationContext(tk(userName, domain, password, logonType));
        }

        public static void UnImpersonate(ImpersonationContext context)
        {
            context?.Dispose();
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// INVALID_HANDLE_VALUE.
        /// </summary>
        internal static readonly IntPtr ui = new IntPtr(-1);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        internal static extern bool um(IntPtr handle);
    }

    /// <summary>
    /// The account the finder runs its directory calls as.
    /// </summary>
    public class LogonCredentials
    {
        public LogonCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; set; }

        public string Password { get; }
    }
}
