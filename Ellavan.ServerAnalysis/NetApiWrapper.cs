using System;
using System.Runtime.InteropServices;

namespace Ellavan.ServerAnalysis
{
    /// <summary>
    /// netapi32 server information calls
    /// </summary>
    public static class NetApiWrapper
    {
        [DllImport("Netapi32", CharSet = CharSet.Unicode)]
        public static extern int NetServerGetInfo(string servername, int level, out IntPtr bufptr);

        [DllImport("Netapi32")]
        public static extern int NetApiBufferFree(IntPtr buffer);
    }

    /// <summary>
    /// SERVER_INFO_101, the result of NetServerGetInfo at level 101
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WorkstationInfo
    {
        public int platform_id;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string name;
        public int major_version;
        public int minor_version;
        public int type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string comment;
    }
}
