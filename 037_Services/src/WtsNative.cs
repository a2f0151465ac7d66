/*
 * Declares the wtsapi32 imports that TerminalSessionReader calls in this order: open a server
 * handle, enumerate its sessions, query each session, free the returned buffers, and close the
 * handle.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Imported PInvoke methods from 'wtsapi32.dll'.
/// </summary>
internal sealed class WtsNative
{
    [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr WTSOpenServer([In] String pServerName);

    /// <summary>
    /// On success, ppSessionInfo points to a native array of pCount records. The reader marshals
    /// each one as a SessionInfo and then releases the array with WTSFreeMemory.
    /// </summary>
    [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern bool WTSEnumerateSessions(
      System.IntPtr hServer,
      [MarshalAs(UnmanagedType.U4)] uint Reserved,
      [MarshalAs(UnmanagedType.U4)] uint Version,
      ref System.IntPtr ppSessionInfo,
      ref int pCount);

    /// <summary>
    /// Releases buffers that the API allocated, such as the session array from enumeration.
    /// </summary>
    [DllImport("wtsapi32.dll")]
    internal static extern void WTSFreeMemory(IntPtr pMemory);

    [DllImport("wtsapi32.dll")]
    internal static extern void WTSCloseServer(IntPtr hServer);

    /// <summary>
    /// CharSet.Auto matches the reader's PtrToStringAuto, so string results such as the client name
    /// decode at the same character width.
    /// </summary>
    [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    internal static extern bool WTSQuerySessionInformation(
        System.IntPtr hServer,
        uint sessionId,
        SessionInfoClass wtsInfoClass,
        out System.IntPtr ppBuffer,
        out int pBytesReturned);
}
