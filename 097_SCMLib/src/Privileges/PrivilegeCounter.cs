using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SCMLib.Privileges
{
    /// <summary>
    /// Privileges of the current thread's (impersonation) token, as 062's PrivilegeCounter sets
    /// them: the token can be taken to hand on, and one privilege at a time switched on or off.
    /// </summary>
    public class PrivilegeCounter
    {
        private const uint TOKEN_QUERY = 0x0008;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_IMPERSONATE = 0x0004;
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        private struct Luid
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct TokenPrivileges
        {
            public int PrivilegeCount;
            public Luid Luid;
            public int Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenThreadToken(IntPtr thread, uint desiredAccess, bool openAsSelf, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, ref Luid luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

        private PrivilegeCounter()
        {
        }

        /// <summary>
        /// The current thread's token; the thread must be impersonating, else this throws. The
        /// caller owns the handle.
        /// </summary>
        public static IntPtr GetThreadToken()
        {
            IntPtr token;
            if (!OpenThreadToken(GetCurrentThread(), TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES | TOKEN_DUPLICATE | TOKEN_IMPERSONATE, true, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return token;
        }

        /// <summary>
        /// Switches the privilege on (b true) or off in the current thread's token; b tells on
        /// return whether it was asked on.
        /// </summary>
        public static void SetThreadPrivileges(string privilege, ref bool b)
        {
            IntPtr token = GetThreadToken();
            try
            {
                var tkp = new TokenPrivileges { PrivilegeCount = 1, Attributes = b ? SE_PRIVILEGE_ENABLED : 0 };
                if (!LookupPrivilegeValue(null, privilege, ref tkp.Luid))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                if (!AdjustTokenPrivileges(token, false, ref tkp, 0, IntPtr.Zero, IntPtr.Zero))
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
