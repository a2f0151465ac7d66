using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// DNS_ADDR: the address (a 32-byte socket address) and eight DWORDs for the caller.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DnsAddr
    {
        internal MaxSa MaxSa;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal uint[] DnsAddrUserDword;
    }
}
