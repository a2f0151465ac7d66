using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.Privileges
{
    /// <summary>
    /// Sets privileges in the impersonating thread's token (FSCRLib's PrivilegeCounter, its thread
    /// call only).
    /// </summary>
    public static class PrivilegeCounter
    {
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int TOKEN_QUERY = 0x0008;

        [StructLayout(LayoutKind.Sequential)]
        private struct TokenPrivileges
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenThreadToken(IntPtr threadHandle, int desiredAccess, bool openAsSelf, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TokenPrivileges newState,
                                                         int bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Enables (b true) or disables the privilege in the thread's token; on return b tells
        /// whether it is enabled. The thread must be impersonating, else its token cannot be opened.
        /// </summary>
        public static void SetThreadPrivileges(string privilege, ref bool b)
        {
            if (!OpenThreadToken(GetCurrentThread(), TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES, true, out IntPtr token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                var tkp = new TokenPrivileges { PrivilegeCount = 1, Attributes = b ? SE_PRIVILEGE_ENABLED : 0 };
                if (!LookupPrivilegeValue(null, privilege, out tkp.Luid)
                    || !AdjustTokenPrivileges(token, false, ref tkp, 0, IntPtr.Zero, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                b = tkp.Attributes == SE_PRIVILEGE_ENABLED;
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
