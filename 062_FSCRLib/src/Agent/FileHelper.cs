/*
 * Thin wrappers over native file move and copy calls that first pass both paths through AddPrefix.
 * When a native call reports failure, the move and the three-argument copy read the last Win32
 * error code and throw it as a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using FSCRLib.UFunctions;

namespace FSCRLib.Agent
{
    /// <summary>
    /// Under code access security, every caller up the stack must hold permission to call unmanaged
    /// code.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    static class FileHelper
    {
        public static void Move(String source, String destination)
        {
            // MoveFile returns false on failure, and the last error code is read right after it.
            if (!NativeMethods.MoveFile(source.AddPrefix(), destination.AddPrefix()))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void FileCopy(String source, String destination)
        {
            // Passes false as the native third argument, and the Boolean result is not turned into
            // an exception here.
            NativeMethods.CopyFile(source.AddPrefix(), destination.AddPrefix(), false);
        }

        public static void FileCopy(String source, String destination, Boolean overwrite)
        {
            // The flag is inverted because the native third argument means fail-if-exists, so
            // overwrite false makes an existing destination an error.
            if (!NativeMethods.CopyFile(source.AddPrefix(), destination.AddPrefix(), !overwrite))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
