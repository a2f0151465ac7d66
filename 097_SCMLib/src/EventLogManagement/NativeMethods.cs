using System;
using System.Runtime.InteropServices;
using SCMLib.EventLogManagement.EventTracing;

namespace SCMLib.EventLogManagement
{
    /// <summary>
    /// The event log API (wevtapi) and file information (kernel32).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("wevtapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr EvtQuery(IntPtr session, string path, string query, EvtQueryFlags flags);

        [DllImport("wevtapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr EvtOpenLog(IntPtr session, string path, EvtOpenLogFlags flags);

        [DllImport("wevtapi.dll", SetLastError = true)]
        internal static extern bool EvtGetLogInfo(IntPtr log, EvtLogPropertyId propertyId, int propertyValueBufferSize, IntPtr propertyValueBuffer, out int propertyValueBufferUsed);

        [DllImport("wevtapi.dll", SetLastError = true)]
        internal static extern bool EvtSeek(IntPtr resultSet, ulong position, IntPtr bookmark, int timeout, EvtSeekFlags flags);

        [DllImport("wevtapi.dll", SetLastError = true)]
        internal static extern bool EvtNext(IntPtr resultSet, int eventArraySize, IntPtr eventArray, int timeout, int flags, out int returned);

        [DllImport("wevtapi.dll", SetLastError = true)]
        internal static extern bool EvtRender(IntPtr context, IntPtr fragment, EvtRenderFlags flags, int bufferSize, IntPtr buffer, out int bufferUsed, out int propertyCount);

        [DllImport("wevtapi.dll", SetLastError = true)]
        internal static extern bool EvtClose(IntPtr handle);

        [DllImport("wevtapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool EvtExportLog(IntPtr session, string path, string query, string targetFilePath, EvtExportFlags flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetFileInformationByHandle(IntPtr file, out ByHandleFileInformation information);
    }
}
