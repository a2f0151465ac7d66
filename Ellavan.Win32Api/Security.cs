using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ellavan.Win32Api
{
    /// <summary>
    /// advapi32 security calls and their flags
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// SECURITY_INFORMATION flags
        /// </summary>
        [Flags]
        public enum SecurityInfo : uint
        {
            Owner = 0x00000001,
            Group = 0x00000002,
            Dacl = 0x00000004,
            Sacl = 0x00000008,
            UnprotectedSacl = 0x10000000,
            ProtectedSacl = 0x40000000,
        }

        public enum SE_OBJECT_TYPE
        {
            SE_REGISTRY_KEY = 4,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int TOKEN_QUERY = 0x0008;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState,
                                                         int bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Enables the named privilege in the token of this process.
        /// </summary>
        public static void EnablePrivilegeByName(string privilegeName)
        {
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (!LookupPrivilegeValue(null, privilegeName, out tp.Luid)
                    || !AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int SetNamedSecurityInfo(string pObjectName, SE_OBJECT_TYPE objectType, SecurityInfo securityInfo,
                                                      byte[] psidOwner, byte[] psidGroup, IntPtr pDacl, IntPtr pSacl);

        [DllImport("advapi32.dll")]
        public static extern int SetSecurityInfo(IntPtr handle, SE_OBJECT_TYPE objectType, SecurityInfo securityInfo,
                                                 byte[] psidOwner, byte[] psidGroup, IntPtr pDacl, IntPtr pSacl);
    }

    public static class Win32Consts
    {
        public const int ERROR_SUCCESS = 0;
    }

    public static class Win32Unicode
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        /// <summary>
        /// Access rights of a file or registry object, as audit records give them.
        /// </summary>
        [Flags]
        public enum AccessMask : uint
        {
            Read = 0x00000001,
            Write = 0x00000002,
            Append = 0x00000004,
            ReadEA = 0x00000008,
            WriteEA = 0x00000010,
            Execute = 0x00000020,
            DeleteChild = 0x00000040,
            ReadAttributes = 0x00000080,
            WriteAttributes = 0x00000100,
            Delete = 0x00010000,
            ReadControl = 0x00020000,
            WriteDac = 0x00040000,
            WriteOwner = 0x00080000,
            Synchronize = 0x00100000,
            AccessSystemSecurity = 0x01000000
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }
    }

    /// <summary>
    /// SECURITY_ATTRIBUTES
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SecurityAttributes
    {
        public int nLength = Marshal.SizeOf(typeof(SecurityAttributes));
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
}
