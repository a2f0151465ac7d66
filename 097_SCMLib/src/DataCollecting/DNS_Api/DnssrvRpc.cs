/*
 * Declares P/Invoke entry points into dnsrpcrrcollector.dll, plus the structs and flag enums they
 * exchange for listing DNS zones and their records. _ctor hands back an opaque context pointer
 * through its out parameter. Every other import in NativeMethods takes that pointer as its first
 * argument, so _ctor has to succeed before zones or records are queried. Results come back as raw
 * IntPtr values: EnumRecords also returns a count, while for EnumZones the count sits inside
 * DnssrvRpcZoneListW2K, and the caller walks the native memory with Marshal.
 */
using System;
using System.Runtime.InteropServices;

namespace SCMLib.DataCollecting.DNS_Api
{
    /// <summary>
    /// Overlays a raw int and the DNS_RECORD_FLAGS view at offset zero, so the same bytes can be
    /// read either way.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Flags
    {
        [FieldOffset(0)]
        int dword;
        [FieldOffset(0)]
        DNS_RECORD_FLAGS flags;
    }

    /// <summary>
    /// Backed by byte so that it takes one byte in DnssrvRpcZoneW2K, matching the native layout
    /// just before Version.
    /// </summary>
    internal enum ZoneType : byte
    {
        Cache = 0,
        /// <summary>The zone is a primary DNS zone and contains records for which it is authoritative.</summary>
        Primary = 1,
        Secondary = 2,
        Stub = 3,
        Forwarder = 4,
        SecondaryCache = 5
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DnssrvRpcZoneW2K
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string pszZoneName;
        /// <summary>
        /// Set of bit flags partially describing this zone.
        /// </summary>
        internal Int32 Flags;
        /// <summary>
        /// Type of DNS zone.
        /// </summary>
        internal ZoneType ZoneType;
        /// <summary>
        /// The version of the DNS server.m. For Windows 2000 Server, this value is DNS_RPC_VERSION (as defined in dns_common.h).
        /// </summary>
        internal Byte Version;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DnssrvRpcZoneListW2K
    {
        internal Int32 dwZoneCount;
        /// <summary>
        /// A raw pointer to native memory; dwZoneCount gives how many entries must be read from it
        /// with Marshal.
        /// </summary>
        internal IntPtr zoneArray;
    }

    /// <summary>
    /// Size = 32 fixes the marshalled size at 32 bytes, whatever the fields add up to; Ipv6Address
    /// is marshalled inline as 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct MaxSa
    {        
        internal AddressFamily AddrFamily;        
        internal UInt16 Port;
        internal uint Ipv4Address;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        internal Byte[] Ipv6Address;
    }

    /// <summary>
    /// Bits combine with |, so Primary | Forward = 0x11 selects both filters at once.
    /// </summary>
    [Flags]
    internal enum ZoneRequestFilter
    {
        Primary = 0x00000001,
        Secondary = 0x00000002,
        Cache = 0x00000004,
        AutoCreated = 0x00000008,
        Forward = 0x00000010,
        Reverse = 0x00000020,
        Forwarder = 0x00000040,
        Stub = 0x00000080,

        DsIntegrated = 0x00000100,
        NonDsinegrated = 0x00000200,

        DomainDp = 0x00000400,
        ForestDp = 0x00000800,
        CustomDp = 0x00001000,
        LegacyDp = 0x00002000,
    }

    [Flags]
    internal enum RecordSelectFlag
    {
        AuthorityData = 0x00000001,
        CacheData = 0x00000002,
        GlueData = 0x00000004,
        RootHintData = 0x00000008,
        AdditionalData = 0x00000010,

        /// <summary>
        /// The child-selection bits sit above the data bits, so they combine with them, as in
        /// AuthorityData | NoChildren = 0x10001.
        /// </summary>
        OnlyChildren = 0x00020000,
        NoChildren = 0x00010000
    }

    internal class NativeMethods
    {
        [DllImport("dnsrpcrrcollector.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int _ctor(string dnsServer, out IntPtr ppContext);

        /// <summary>
        /// Besides the int return, this fills pPatternDataList with a native pointer and count with
        /// the number of entries behind it.
        /// </summary>
        [DllImport("dnsrpcrrcollector.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int EnumRecords(
            IntPtr pContext,
            string zoneName,
            string nodeName,
            string filterByName,
            DnsType filterByType,
            RecordSelectFlag time,
            out IntPtr pPatternDataList,
            out Int32 count);

        [DllImport("dnsrpcrrcollector.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Finalizer(IntPtr pContext);

        [DllImport("dnsrpcrrcollector.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int EnumZones(IntPtr pContext, string pServerName, ZoneRequestFilter filter, out IntPtr pZones);

        [DllImport("dnsrpcrrcollector.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int QueryZoneInfo(IntPtr pContext, string pszZone, string pszProperty, out IntPtr pResult);

        [DllImport("dnsrpcrrcollector.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int QueryZoneInfo2(IntPtr pContext, string pszZone, string pszProperty, out IntPtr pResult);
    }
}
