/*
 * Describes one collected membership: a Guid id, the collection time, the user and that user's
 * group memberships. It must be disposed after use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace MembershipTracker.Interfaces.Data 
{
    public interface IUserMembership : IDisposable
    {
        Guid UserMembershipGuid { get; }

        DateTime CollectionTime { get; }

        IUser2 User { get; }

        IList<IGroupMembership> Groups { get; }
    }
}
