/*
 * Defines share type and share flag enums and the marshalling layouts for share information.
 * ShareInfo502Native, ShareInfo2 and ShareInfo503 use sequential Unicode layouts whose field order
 * must match the native records, with strings marshalled as LPWStr pointers. ShareInfo502 carries
 * the same data as plain managed fields and holds the security descriptor as a byte array instead
 * of a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SCMLib.DataCollecting.FileShares
{ 
    /// <summary>
    /// The low values are not independent bits: Ipc = 3 equals Printer | Device, and Disk = 0 is
    /// contained in every value. The base type is therefore compared as a whole while Special is
    /// tested as a bit, so 0x80000003 is a special IPC share.
    /// </summary>
    [Flags]
    internal enum ShareType : uint
    {
        Disk = 0x00000000,
        Printer = 0x00000001,
        Device = 0x00000002,
        Ipc = 0x00000003,
        Special = 0x80000000
    }

    [Flags]
    internal enum Shi1005 : int
    {
        Dfs = 0x00000001,
        DfsRoot = 0x00000002,
        /// <summary>
        /// CscMask covers the bits 0x30, and masking the flags with it yields one ClientSideCaching
        /// value, as in 0x820 &amp; 0x30 = 0x20, which is CacheVdo.
        /// </summary>
        CscMask = 0x00000030,
        RestrictExclusiveOpens = 0x00000100,
        ForceSharedDelete = 0x00000200,
        AllowNamespaceCaching = 0x00000400,
        AccessBasedDirectoryEnum = 0x00000800,
        ForceLevel2Oplock = 0x00001000,
        EnableHash = 0x00002000,
        EnableCa = 0x00004000,
        EncryptData = 0x00008000,
    }

    internal enum ClientSideCaching
    {
        CacheManualReint = 0x00,
        CacheAutoReint = 0x10,
        CacheVdo = 0x20,
        CacheNone = 0x30,
    }
        
    //users should use this structure to work with data
    internal struct ShareInfo502      
    {
        public string shi_netname;
        public ShareType shi_type; 
        public string shi_remark;
        public int shi_permissions;
        public int shi_max_uses;
        public int shi_current_uses;
        public string shi_path; 
        public string shi_passwd; 
        public int shi_reserved;
        public byte[] shi_sd;
    }

    //from this structures copy from unmanaged mem for marshalling
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ShareInfo502Native
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_netname;
        /// <summary>
        /// Marshalled as a four-byte unsigned value to match the width of the native field.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public ShareType shi_type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_remark;
        public int shi_permissions;
        public int shi_max_uses;
        public int shi_current_uses;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_path;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_passwd;
        public int shi_reserved;
        /// <summary>
        /// Kept as a raw pointer, so marshalling this struct copies only the address and not the
        /// descriptor bytes.
        /// </summary>
        public IntPtr shi_security_descriptor;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ShareInfo2
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_netname;
        public ShareType shi_type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_remark;
        public int shi_permissions;
        public int shi_max_uses;
        public int shi_current_uses;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_path;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi_passwd;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ShareInfo503
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string    shi_netname;
        [MarshalAs(UnmanagedType.U4)]
        public ShareType shi_type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string    shi_remark;
        public Int32     shi_permissions;
        public Int32     shi_max_uses;
        public Int32     shi_current_uses;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string    shi_path;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string    shi_passwd;
        /// <summary>
        /// servername sits between shi_passwd and shi_reserved; moving it would shift every later
        /// field out of line with native memory.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string    servername;
        public Int32     shi_reserved;
        public IntPtr    shi_security_descriptor;
    }
}
