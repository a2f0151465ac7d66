/*
 * Managed copy of a LOCALGROUP_MEMBERS_INFO_2 entry that turns the native SID pointer into a
 * SecurityIdentifier, so its values remain usable after the native buffer is freed.
 */
using System.Security.Principal;

namespace SCMLib.ServerAnalysis.Native
{
    internal struct LocalGroupMembersInfo2
    {
        public SecurityIdentifier Sid;
        public SID_NAME_USE SidUsage;
        public string DomainAndName;

        public LocalGroupMembersInfo2(LOCALGROUP_MEMBERS_INFO_2 native)
        {
            Sid = new SecurityIdentifier(native.Sid);
            SidUsage = native.SidUsage;
            DomainAndName = native.DomainAndName;
        }
    }
}
