/*
 * Defines read-only access to the legacy store, looking up a legacy membership by user or by its
 * Guid. The tracker must be disposed after use.
 */
using System;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;
using System.DirectoryServices.ActiveDirectory;
using System.Data.SQLite;
using MembershipTracker.Data.Exceptions;
using MembershipTracker.ErrorCollector;

namespace MembershipTracker.Legacy
{
    public interface ILegacyMembershipHistoryTracker : IDisposable
    {
        ILegacyUserMembership GetMembership(IUser user);
        ILegacyUserMembership GetMembership(Guid membershipId);
    }
}
