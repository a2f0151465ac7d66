/*
 * Accumulates user memberships from several refresh results, keeping one entry per user SID,
 * together with their errors. When a user appears again, its groups are folded into the stored
 * entry's Groups collection. A group SID that is already present is kept, replaced or supplemented
 * depending on which entries count as master memberships.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Data;

internal sealed class MembershipMerger : RefreshResult
{
    readonly List<IUserMembership> _collection = new List<IUserMembership>();

    public IEnumerable<IUserMembership> GetMemberships()
    {
        return _collection;
    }

    public void MergeMemberships(IEnumerable<IUserMembership> values)
    {
        foreach (IUserMembership obj in values)
        {
            IUserMembership membership = obj;
            // SIDs are compared case-insensitively. The first membership seen for a SID becomes
            // the stored entry, and later ones change its Groups instead of being added.
            IUserMembership tmp = _collection.Find(objMembership =>
                string.Equals(objMembership.User.UserSid, membership.User.UserSid,
                    StringComparison.OrdinalIgnoreCase));
            if (tmp != null)
            {
                foreach (var group in membership.Groups)
                {
                    AddGroup(tmp.Groups, group);
                }
            }
            else
            {
                _collection.Add(membership);
            }
        }
    }

    /// <summary>
    /// If the SID is already present, an incoming master entry is dropped. Otherwise, an existing
    /// master entry is replaced by the incoming one. If neither is master, the incoming entry is
    /// added only when GroupMembershipComparer2 finds no equal one.
    /// </summary>
    static void AddGroup(ICollection<IGroupMembership> collection, IGroupMembership obj)
    {
        var comparer = new GroupMembershipComparer2();
        var findResult = collection.Where(objGroup =>
            string.Equals(objGroup.Group.GroupSid, obj.Group.GroupSid, StringComparison.OrdinalIgnoreCase));

        if (findResult.Any())
        {
            if (IsMasterMembership(obj.Group))
                return;

            var masterMembership = findResult.FirstOrDefault(objGroup => IsMasterMembership(objGroup.Group));

            if (masterMembership != null)
            {
                collection.Remove(masterMembership);
                collection.Add(obj);
                return;
            }

            if (findResult.FirstOrDefault(step => comparer.Equals(step, obj)) == null)
                collection.Add(obj);
            return;
        }

        collection.Add(obj);
    }
    /// <summary>
    /// Master means no domain, or a domain with no group name. For example, Domain "X" with
    /// GroupName "" is master.
    /// </summary>
    static bool IsMasterMembership(IGroup2 obj)
    {
        if (!string.IsNullOrEmpty(obj.Domain))
        {
            return string.IsNullOrEmpty(obj.GroupName);
        }
        return true;
    }

    /// <summary>
    /// Copies the other merger's errors first, then merges its memberships into this one.
    /// </summary>
    public void MergeFrom(MembershipMerger results)
    {
        foreach (RefreshInfo refreshInfo in results.Errors)
            Errors.Add(refreshInfo);
        MergeMemberships(results.GetMemberships());
    }
}
