/*
 * Collects memberships for a set of user names into a dictionary keyed by string, finds one by
 * Guid, clears membership history, and is disposable.
 */
using System;
using System.Collections.Generic;


using IUserMembership = MembershipTracker.Interfaces.Data.IUserMembership;

namespace Ellavan.Spa.Core.Membership
{
    public interface IMembershipProvider : IDisposable
    {
        IDictionary<string, IUserMembership> CollectMemberships(HashSet<string> userNames);

        IUserMembership GetMembership(Guid id);

        void ClearMembershipHistory();
    }
}
