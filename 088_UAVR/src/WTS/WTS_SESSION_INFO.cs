/*
 * Managed layouts for one session enumeration entry and the two SessionFlags values that
 * LockStatusDecoder compares against.
 */
#nullable disable
using System;
using System.Runtime.InteropServices;

namespace WTS
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WTS_SESSION_INFO
    {
        public Int32 SessionID;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string WinStationName;
        public WTS_CONNECTSTATE_CLASS State;
    }

    public enum WTS_LOCK_STATUS
    {
        WTS_SESSIONSTATE_LOCK = 0x00000000,
        WTS_SESSIONSTATE_UNLOCK = 0x00000001
    }
}
