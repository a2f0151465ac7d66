using System;
using System.Runtime.InteropServices;

namespace SCMLib.ServerAnalysis.Native
{
    /// <summary>
    /// A local group member as NetLocalGroupGetMembers returns it at level 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LOCALGROUP_MEMBERS_INFO_2
    {
        public IntPtr Sid;
        public SID_NAME_USE SidUsage;
        public string DomainAndName;
    }
}
