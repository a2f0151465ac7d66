/*
 * Has the same shape as IUserMembership, except that Groups holds IGroup2 values directly instead
 * of IGroupMembership entries that carry their own ids.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.Legacy
{
    public interface ILegacyUserMembership : IDisposable
    {
        Guid UserMembershipGuid { get; }

        DateTime CollectionTime { get; }

        IUser2 User { get; }

        IList<IGroup2> Groups { get; }
    }
}
