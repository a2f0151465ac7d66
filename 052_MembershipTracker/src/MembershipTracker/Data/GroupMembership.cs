/*
 * Pairs a group with a Guid id. The constructor rejects a null group with ArgumentNullException,
 * while any Guid is accepted, Guid.Empty included.
 */
using System;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.Data
{
    public class GroupMembership : IGroupMembership
    {
        public GroupMembership(Guid id, IGroup2 group)
        {
            if (group == null) throw new ArgumentNullException("group");
            this.Id = id;
            this.Group = group;
        }

        public Guid Id { get; private set; }

        public IGroup2 Group { get; private set; }
    }
}
