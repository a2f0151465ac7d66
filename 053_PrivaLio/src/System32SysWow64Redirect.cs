/*
 * Wraps the kernel32 calls that turn off and restore WOW64 file-system redirection. An exception
 * from either call is traced and turned into a false return, so callers only need to check the
 * bool.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PrivaLio
{
    public static class System32SysWow64Redirect
    {
        // convenient helper methods to ease some common exceptions raised because of the file system redirection mechanism

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr Ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr Ptr);

        /// <summary>
        /// Ptr receives the previous redirection state; pass it to Wow64RevertWow64FsRedirect on
        /// the same thread to restore redirection.
        /// </summary>
        public static bool Wow64DisableWow64FsRedirect(ref IntPtr Ptr)
        {
            try
            {
                // A false result without an exception leaves a Win32 error code, because
                // SetLastError is true.
                return Wow64DisableWow64FsRedirection(ref Ptr);
            }
            catch (Exception error)
            {
                const string errorMessage = @"WOW64 Instance FS redirection error: ";
                Trace.TraceError(errorMessage + error.ToString());
                return false;
            }
        }

        public static bool Wow64RevertWow64FsRedirect(IntPtr Ptr)
        {
            try
            {
                return Wow64RevertWow64FsRedirection(Ptr);
            }
            catch (Exception error)
            {
                const string errorMessage = @"WOW64 Instance FS redirection error: ";
                Trace.TraceError(errorMessage + error.ToString());
                return false;
            }
        }
    }
}
