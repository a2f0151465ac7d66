/*
 * Declares the Win32 DuplicateHandle function from kernel32 so managed code can copy a handle from
 * one process into another. SetLastError is on, so after a false return the caller can read the
 * Win32 error with Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace remotinghost.Internal.Native
{
    //https://docs.microsoft.com/en-us/windows/win32/api/securitybaseapi/nf-securitybaseapi-duplicatehandle
    //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724251(v=vs.85).aspx
    internal static class NativeMethods // P/Invoke signatures must be in a static (NOT namespace-level) class
    {
        /// <summary>
        /// Returns false on failure. When dwOptions is 0, the copy gets the access given in
        /// dwDesiredAccess and the source handle stays open in the calling process.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern bool DuplicateHandle(
           IntPtr hSourceProcessHandle,
           IntPtr hSourceHandle,
           IntPtr hTargetProcessHandle,
           out IntPtr lpTargetHandle,
           Int32 dwDesiredAccess,
           [MarshalAs(UnmanagedType.Bool)] Boolean bInheritHandle,
           Int32 dwOptions);
    }
}
