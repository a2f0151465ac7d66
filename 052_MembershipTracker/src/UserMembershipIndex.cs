using MembershipTracker.Interfaces.Data;

internal sealed class UserMembershipIndex : KeyedLookup<IUser, UserMembership>
{
    /// <summary>
    /// Keys users and memberships by user name only, so the domain plays no part in matching.
    /// </summary>
    public UserMembershipIndex()
        : base(user => user.UserName, membership => membership.User.UserName)
    {
    }
}
