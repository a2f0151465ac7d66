/*
 * Managed copy of a LOCALGROUP_MEMBERS_INFO_2 record: the member's SID is turned into a
 * SecurityIdentifier, while its usage and domain-qualified name are copied as they are.
 */
#region Using section

using System.Security.Principal;

#endregion

namespace FSCRLib.ServerAnalysis
{
	internal struct LocalGroupMembersInfo2
	{
		public SecurityIdentifier Sid;
		public SidNameUse SidUsage;
		public string DomainAndName;

		public LocalGroupMembersInfo2(LOCALGROUP_MEMBERS_INFO_2 info)
		{
			this.Sid = new SecurityIdentifier(info.Sid);
			this.SidUsage = info.SidUsage;
			this.DomainAndName = info.DomainAndName;
		} // public LocalGroupMembersInfo2(LOCALGROUP_MEMBERS_INFO_2 info)
	} // internal struct LocalGroupMembersInfo2
} // namespace FSCRLib.ServerAnalysis
