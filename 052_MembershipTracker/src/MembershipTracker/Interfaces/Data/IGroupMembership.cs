/*
 * Pairs a Guid id with the group it refers to.
 */
using System;

namespace MembershipTracker.Interfaces.Data
{
    public interface IGroupMembership
    {
        Guid Id{ get; }

        IGroup2 Group {get;}
    }
}
