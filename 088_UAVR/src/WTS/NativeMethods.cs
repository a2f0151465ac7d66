/*
 * P/Invoke declarations for Terminal Services session calls: enumerating and querying sessions,
 * freeing the buffers they return, sending a message box to a session, and registering a window
 * for session change notices. LocalServerHandle and CurrentSessionId are the values passed to mean
 * the local server and the calling session.
 */
#nullable disable
using System;
using System.Runtime.InteropServices;

namespace WTS
{
    public static class NativeMethods
    {
        public static readonly IntPtr LocalServerHandle = IntPtr.Zero;
        public const int CurrentSessionId = -1;
        public const int WM_WTSSESSION_CHANGE = 0x02B1;

        /// <summary>
        /// On success ppSessionInfo points to pCount WTS_SESSION_INFO entries, which must later be
        /// released with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int WTSEnumerateSessions(
            nint hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            out nint ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] out Int32 pCount);

        /// <summary>
        /// The returned buffer is native memory and must be released with WTSFreeMemory after it
        /// has been read.
        /// </summary>
        [DllImport("Wtsapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern bool WTSQuerySessionInformation(
            nint hServer,
            int sessionId,
            WTS_INFO_CLASS wtsInfoClass,
            out nint buffer,
            out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(nint memory);

        /// <summary>
        /// Declared against Kernel32, which exports this function.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        [DllImport("Wtsapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int WTSSendMessage(
            nint hServer,
            int sessionId,
            [MarshalAs(UnmanagedType.LPTStr)] string title,
            int titleLength,
            [MarshalAs(UnmanagedType.LPTStr)] string message,
            int messageLength,
            int style,
            int timeout,
            out RemoteMessageBoxResult result,
            bool wait);

        /// <summary>
        /// A registered window receives WM_WTSSESSION_CHANGE messages until
        /// WTSUnRegisterSessionNotification is called for the same handle.
        /// </summary>
        [DllImport("WtsApi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd,
            [MarshalAs(UnmanagedType.U4)] SessionNotificationFlags flags);

        [DllImport("WtsApi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
    }
}
