/*
 * Converts a classic .evt log file to .evtx with EvtExportLog on the local machine. The source
 * path serves as the query, no channel is given, and the file-path flag is set. A failure throws
 * Win32Exception with the last error, and the class demands unmanaged code permission from its
 * callers.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Permissions;

namespace FSCRLib.EventLogManagement
{
    [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    internal static class EvtFunctions
    {
        public const uint ErrorInsufficientBuffer = 122;
        public const int ErrorEventlogFileCorrupt = 1500;

        public static void ConvertEvtToEvtx(string sourceEvtFileName, string destinationEvtxFileName)
        {
            IntPtr server = IntPtr.Zero;
            string query = sourceEvtFileName;
            string channel = null;
            string target = destinationEvtxFileName;

            if (!NativeMethods.EvtExportLog(server, query, channel, target, EvtExportFlags.EvtExportLogFilePath))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
