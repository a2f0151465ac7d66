/*
 * Holds the two 32-bit halves of one 64-bit value, which combine as ((ulong)dwHighDateTime << 32)
 * | dwLowDateTime.
 */
using System.Runtime.InteropServices;

namespace SCMLib.EventLogManagement.EventTracing
{
    // Match the FILETIME structure definition
    [StructLayout(LayoutKind.Sequential)]
    internal struct FileTime
    {
        internal uint dwLowDateTime;
        internal uint dwHighDateTime;
    }
}
