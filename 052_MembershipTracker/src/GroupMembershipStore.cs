using MembershipTracker.Interfaces.Data;

/// <summary>
/// Group memberships keyed by the group SID
/// </summary>
sealed partial class GroupMembershipStore : KeyedLookup<SecurityIdentity, IGroupMembership>, ITryGroupLookup, IMappingResult<SecurityIdentity, IGroupMembership>
{
    /// <summary>
    /// Looks up by the SID string in the secondary index; returns false when the group was not
    /// among the requested groups or no membership was resolved for it.
    /// </summary>
    public bool TryGetGroupMembership(string sid, out IGroupMembership membership)
    {
        return secondaryEntries.TryGetValue(sid, out membership);
    }
}
