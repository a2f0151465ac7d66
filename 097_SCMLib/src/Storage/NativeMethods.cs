using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SCMLib.Storage
{
    /// <summary>
    /// Flushing and renaming an open file (kernel32, ntdll).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FlushFileBuffers(SafeFileHandle file);

        [DllImport("ntdll.dll")]
        internal static extern int NtSetInformationFile(IntPtr file, ref IoStatusBlock ioStatusBlock, IntPtr information, int length, FileInformationClass informationClass);
    }
}
