using System;
using System.Runtime.InteropServices;

namespace SCMLib.ComSec
{
    /// <summary>The remote machine of CoCreateInstanceEx.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct COSERVERINFO
    {
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwszName;
        public IntPtr pAuthInfo;
        public uint dwReserved2;
    }

    /// <summary>One interface asked of CoCreateInstanceEx and what came back.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MULTI_QI
    {
        public IntPtr iid;
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pItf;
        public int hr;
    }

    /// <summary>Where a COM object is created.</summary>
    internal static class CLSCTX
    {
        public const uint CLSCTX_INPROC_SERVER = 0x1;
        public const uint CLSCTX_REMOTE_SERVER = 0x10;
    }

    /// <summary>RPC_C_AUTHN_LEVEL_*.</summary>
    internal enum RpcAuthNLevel : uint
    {
        Default = 0,
        None = 1,
        Connect = 2,
        Call = 3,
        Pkt = 4,
        PktIntegrity = 5,
        PktPrivacy = 6
    }

    /// <summary>RPC_C_IMP_LEVEL_*.</summary>
    internal enum RpcImpLevel : uint
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4
    }

    /// <summary>EOAC_* capabilities.</summary>
    [Flags]
    internal enum EoAuthNCap : uint
    {
        None = 0,
        StaticCloaking = 0x20,
        DynamicCloaking = 0x40
    }
}
