using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using SCMLib.ComSec;
using SCMLib.EventLogManagement;
using SCMLib.EventLogManagement.EventTracing;
using SCMLib.Storage;

namespace SCMLib
{
    /// <summary>
    /// The Windows functions the library calls directly: logon tokens and handles (advapi32,
    /// kernel32), remote COM activation and proxy security (ole32), the event log API (wevtapi) and
    /// file information (kernel32, ntdll).
    /// </summary>
    internal static partial class NativeMethods
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool DuplicateToken(IntPtr existingToken, int impersonationLevel, ref IntPtr duplicateToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DuplicateHandle(IntPtr sourceProcess, IntPtr sourceHandle, IntPtr targetProcess, out IntPtr targetHandle,
            int desiredAccess, bool inheritHandle, int options);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("ole32.dll")]
        internal static extern int CoSetProxyBlanket(IntPtr proxy, uint authnSvc, uint authzSvc, IntPtr serverPrincName,
            RpcAuthNLevel authnLevel, RpcImpLevel impLevel, IntPtr authInfo, EoAuthNCap capabilities);

        [DllImport("ole32.dll")]
        internal static extern void CoCreateInstanceEx(ref Guid clsid, [MarshalAs(UnmanagedType.IUnknown)] object outer, uint clsContext,
            ref COSERVERINFO serverInfo, uint count, [In, Out] MULTI_QI[] results);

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

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FlushFileBuffers(SafeFileHandle file);

        [DllImport("ntdll.dll")]
        internal static extern int NtSetInformationFile(IntPtr file, ref IoStatusBlock ioStatusBlock, IntPtr information, int length, FileInformationClass informationClass);
    }
}
