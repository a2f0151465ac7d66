using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.SQLA.Common.Native
{
    /// <summary>
    /// The kernel32 calls the collector makes to take over the exit event its parent hands down.
    /// </summary>
    public static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle,
            out SafeWaitHandle lpTargetHandle, uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, uint dwOptions);

        [DllImport("kernel32.dll")]
        public static extern SafeProcessHandle GetCurrentProcess();
    }
}
