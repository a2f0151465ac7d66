using System;
using System.Runtime.InteropServices;

namespace SCMLib.ComSec
{
    /// <summary>
    /// Remote COM activation and proxy security (ole32).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("ole32.dll")]
        internal static extern int CoSetProxyBlanket(IntPtr proxy, uint authnSvc, uint authzSvc, IntPtr serverPrincName,
            RpcAuthNLevel authnLevel, RpcImpLevel impLevel, IntPtr authInfo, EoAuthNCap capabilities);

        [DllImport("ole32.dll")]
        internal static extern void CoCreateInstanceEx(ref Guid clsid, [MarshalAs(UnmanagedType.IUnknown)] object outer, uint clsContext,
            ref COSERVERINFO serverInfo, uint count, [In, Out] MULTI_QI[] results);
    }
}
