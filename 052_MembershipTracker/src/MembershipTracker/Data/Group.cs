/*
 * Holds an immutable group identity. Two groups are equal when Domain and GroupSid match ignoring
 * case; GroupName plays no part, so two groups whose names differ still compare equal.
 */
using System;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.Data
{
    public class Group : IGroup2
    {
        public Group(string groupName, string groupSid, string domain)
        {
            GroupName = groupName;
            GroupSid = groupSid;
            Domain = domain;
        }
        public string GroupSid { get; private set; }
        public string GroupName { get; private set; }
        public string Domain { get; private set; }

        public override bool Equals(Object obj)
        {
            IGroup2 g = (obj as IGroup2);
            // Accepts any IGroup2 implementation, not only Group, so a Group can equal another
            // type with the same domain and SID.
            return ((g != null) ? Equals(g) : false);
        }

        public bool Equals(IGroup2 other)
        {
            if (String.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase) &&
                String.Equals(this.GroupSid, other.GroupSid, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Both parts are upper-cased before hashing, so values that are equal under the
            // case-insensitive Equals hash alike; for example, domain "corp" and domain "CORP"
            // give the same hash.
            return (this.Domain.ToUpper().GetHashCode() ^ this.GroupSid.ToUpper().GetHashCode()).GetHashCode();
        }
    }
}
