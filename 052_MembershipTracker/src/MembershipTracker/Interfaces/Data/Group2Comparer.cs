/*
 * Compares IGroup2 values the way Group.Equals does, by Domain and GroupSid ignoring case. This
 * lets hash-based collections of any IGroup2 implementation deduplicate groups by identity.
 */
using System;
using System.Collections.Generic;

namespace MembershipTracker.Interfaces.Data
{
    public class Group2Comparer : IEqualityComparer<IGroup2>
    {
        public bool Equals(IGroup2 x, IGroup2 y) 
        {
            if (x.Domain.Equals(y.Domain, StringComparison.OrdinalIgnoreCase) && 
                (x.GroupSid.Equals(y.GroupSid, StringComparison.OrdinalIgnoreCase)))
                return true;
            return false;
        }

        public int GetHashCode(IGroup2 g) 
        {
            return (g.Domain.ToUpper().GetHashCode() ^ g.GroupSid.ToUpper().GetHashCode()).GetHashCode();
        }
    }
}
