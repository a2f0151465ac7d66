/*
 * Answers legacy membership lookups, by user or by Guid tag, from a SqliteMembershipStore2 opened
 * on the given path. The store is created on the first lookup and then reused for later lookups.
 * Releasing the tracker disposes the store.
 */
using System;
using MembershipTracker.Common;
using MembershipTracker.Interfaces.Data;
using MembershipTracker.Legacy;

internal sealed class LegacyMembershipHistoryTracker : DisposableObject, ILegacyMembershipHistoryTracker
{
    readonly string _path;

    SqliteMembershipStore2 _source;

    internal LegacyMembershipHistoryTracker(string path)
    {
        _path = path;
    }
    SqliteMembershipStore2 GetSource()
    {
        return _source ?? (_source = new SqliteMembershipStore2(_path));
    }

    protected override void ReleaseManagedResources()
    {
        if (_source != null)
        {
            _source.Dispose();
            // Clearing the field keeps a second release from disposing the store again.
            _source = null;
        }
        base.ReleaseManagedResources();
    }

    public ILegacyUserMembership GetMembership(IUser user)
    {
        return GetSource().GetMembership(user);
    }

    public ILegacyUserMembership GetMembership(Guid tag)
    {
        return GetSource().GetMembership(tag);
    }

}
