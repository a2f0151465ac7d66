using System;
using System.Runtime.InteropServices;

namespace SCMLib.Impersonation
{
    /// <summary>
    /// Logon tokens and handles (advapi32, kernel32).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool DuplicateToken(IntPtr existingToken, int impersonationLevel, ref IntPtr duplicateToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DuplicateHandle(IntPtr sourceProcess, IntPtr sourceHandle, IntPtr targetProcess, out IntPtr targetHandle,
            int desiredAccess, bool inheritHandle, int options);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
