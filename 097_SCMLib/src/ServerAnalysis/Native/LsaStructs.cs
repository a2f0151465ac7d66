using System;
using System.Runtime.InteropServices;

namespace SCMLib.ServerAnalysis.Native
{
    // The LSA and workstation structures the server discovery reads (ntsecapi.h, lmwksta.h).

    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_UNICODE_STRING
    {
        public ushort Length;
        public ushort MaximumLength;
        public IntPtr Buffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POLICY_ACCOUNT_DOMAIN_INFO
    {
        public LSA_UNICODE_STRING DomainName;
        public IntPtr DomainSid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POLICY_PRIMARY_DOMAIN_INFO
    {
        public LSA_UNICODE_STRING Name;
        public IntPtr Sid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POLICY_DNS_DOMAIN_INFO
    {
        public LSA_UNICODE_STRING Name;
        public LSA_UNICODE_STRING DnsDomainName;
        public LSA_UNICODE_STRING DnsForestName;
        public Guid DomainGuid;
        public IntPtr Sid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WKSTA_INFO_100
    {
        public int PlatformId;
        public IntPtr ComputerName;
        public IntPtr LanGroup;
        public int VerMajor;
        public int VerMinor;
    }
}
