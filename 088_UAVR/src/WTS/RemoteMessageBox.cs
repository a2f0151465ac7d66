/*
 * Enums and sequential structs used by the session messaging and session query interop.
 */
#nullable disable
using System.Runtime.InteropServices;

namespace WTS
{
    /// <summary>
    /// Values 0 and 1 match the native this-session and all-sessions notification flags.
    /// </summary>
    public enum SessionNotificationFlags { ThisSession, AllSessions };

    /// <summary>
    /// Values 0 through 5 follow the Win32 message box button style order.
    /// </summary>
    public enum RemoteMessageBoxButtons
    {
        Ok,
        OkCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTSINFOEX
    {
        public uint Level;
        public uint Reserved; // alignment
        /// <summary>
        /// Data follows two uints, the layout LockStatusDecoder reads.
        /// </summary>
        public WTSINFOEX_LEVEL Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTSINFOEX_LEVEL
    {
        public WTSINFOEX_LEVEL1 WTSInfoExLevel1;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WTSINFOEX_LEVEL1
    {
        public uint SessionId;
        public WTS_CONNECTSTATE_CLASS SessionState;
        public int SessionFlags; // WTS_SESSIONSTATE_LOCK (0x00000000) | WTS_SESSIONSTATE_UNLOCK (0x00000001)
    }
}
