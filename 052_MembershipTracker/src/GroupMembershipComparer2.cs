/*
 * Treats two memberships as equal when their groups match on SID, domain and name, compared
 * case-insensitively with invariant culture.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.Interfaces.Data;

internal sealed class GroupMembershipComparer2 : IEqualityComparer<IGroupMembership>
{
    public bool Equals(IGroupMembership x, IGroupMembership y)
    {
        if ((string.Equals(x.Group.GroupSid, y.Group.GroupSid, StringComparison.InvariantCultureIgnoreCase)) &&
            (string.Equals(x.Group.Domain, y.Group.Domain, StringComparison.InvariantCultureIgnoreCase)))
        {
            return (string.Equals(x.Group.GroupName, y.Group.GroupName, StringComparison.InvariantCultureIgnoreCase));
        }

        return false;
    }

    public int GetHashCode(IGroupMembership obj)
    {
        // A null membership hashes to 0. Otherwise the lower-cased hashes of the same three fields
        // are XORed, so values that differ only in case hash alike.
        return (obj != null) ? (obj.Group.GroupSid.ToLower().GetHashCode() ^ obj.Group.GroupName.ToLower().GetHashCode() ^ obj.Group.Domain.ToLower().GetHashCode()) : default(int);
    }
}
