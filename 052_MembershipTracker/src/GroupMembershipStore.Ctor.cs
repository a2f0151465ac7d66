using System.Collections.Generic;

/// <summary>
/// The half of GroupMembershipStore that was not shipped: the requested groups keyed by SID
/// string, the resolved memberships by their group's SID, as TryGetGroupMembership reads them.
/// </summary>
sealed partial class GroupMembershipStore
{
    public GroupMembershipStore(IEnumerable<SecurityIdentity> groups)
        : base(groups, sid => sid.ToSidString(), membership => membership.Group.GroupSid)
    {
    }
}
