/*
 * Looks up memberships by user, keying both users and memberships on the user name alone.
 */
using MembershipTracker.Interfaces.Data;

internal sealed class UserMembershipIndex : KeyedLookup<IUser, UserMembership>
{
    public UserMembershipIndex(System.Collections.Generic.IEnumerable<IUser> users)
        : base(users, user => user.UserName, membership => membership.User.UserName)
    {
    }
}
