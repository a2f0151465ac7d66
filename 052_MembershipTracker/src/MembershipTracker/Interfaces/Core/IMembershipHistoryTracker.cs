/*
 * Defines the public tracker: it looks up stored memberships by user or by id, tests group
 * membership, refreshes from a list of users and returns an error summary, clears history, and
 * uploads to a SQL database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;

namespace MembershipTracker.Interfaces.Core
{
    public interface IMembershipHistoryTracker : IDisposable
    {
        IUserMembership GetMembership(IUser user);

        IUserMembership GetMembership(Guid membershipId);

        bool IsMemberOf(IUser user, IGroup group);

        IRefreshResult RefreshMembership(IEnumerable<IUser> users);

        void ClearMembershipHistory();

        void UploadToSSRSDB(SQLDBConnectionSettings dbConnectionSettings);
    }
}
