using System;

namespace ELMLib.Impersonation
{
    /// <summary>
    /// A logon token that ImpersonationContext impersonates; disposing closes it.
    /// </summary>
    public interface IImpersonationToken : IDisposable
    {
        IntPtr TokenHandle { get; }
    }

    public interface ITokenProvider
    {
        IImpersonationToken CreateToken();
    }

    public enum LogonUserProvider
    {
        LOGON32_PROVIDER_DEFAULT = 0
    }

    internal static class UnsafeNativeMethods
    {
        [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool DuplicateToken(IntPtr existingToken, int impersonationLevel, ref IntPtr duplicateToken);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool RevertToSelf();

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
