/*
 * Treats two group memberships as equal when their group SIDs match under invariant,
 * case-insensitive comparison; a null membership hashes to zero.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.Interfaces.Data;

internal sealed class GroupMembershipComparer : IEqualityComparer<IGroupMembership>
{
	public bool Equals(IGroupMembership x, IGroupMembership y)
	{
		return StringComparer.InvariantCultureIgnoreCase.Compare(x.Group.GroupSid, y.Group.GroupSid) == 0;
	}

	public int GetHashCode(IGroupMembership obj)
	{
		if (obj == null)
		{
			return 0;
		}
		return obj.Group.GroupSid.GetHashCode();
	}
}
