/*
 * Holds one collection of a user's memberships: its id, the user, the UTC time it was made, the
 * raw group SIDs and the resolved group memberships. ResolveGroups turns the raw SIDs into
 * membership entries, so SetRawGroups must be called before it.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.Data;
using MembershipTracker.Interfaces.Data;

internal sealed class UserMembership : IUserMembership, IDisposable
{
	private IEnumerable<SecurityIdentity> ids;

	private Guid id;

	private IUser2 user;

	private DateTime collectionTime;

	private readonly IList<IGroupMembership> GroupMemberships = new List<IGroupMembership>();

	public UserMembership(Guid id, IUser2 user)
		: this(id, user, DateTime.UtcNow)
	{
	}

	private UserMembership(Guid id, IUser2 user, DateTime time)
	{
		// The user is required; the id is stored unchecked.
		if (user == null)
		{
			throw new ArgumentNullException(StringResolver.GetString(1705629627));
		}
		SetUserMembershipGuid(id);
		SetUser(user);
		SetCollectionTime(time);
	}

	public IEnumerable<SecurityIdentity> GetRawGroups()
	{
		// Unset raw groups read as an empty sequence rather than null.
		return ids ?? new SecurityIdentity[0];
	}

	public void SetRawGroups(IEnumerable<SecurityIdentity> sids)
	{
		ids = sids;
	}

	public Guid UserMembershipGuid => id;

	private void SetUserMembershipGuid(Guid value)
	{
		id = value;
	}

	public IUser2 User => user;

	private void SetUser(IUser2 value)
	{
		user = value;
	}

	public DateTime CollectionTime => collectionTime;

	private void SetCollectionTime(DateTime value)
	{
		collectionTime = value;
	}

	public IList<IGroupMembership> Groups => GroupMemberships;

	public void ResolveGroups(ITryGroupLookup resolver, out ICollection<SecurityIdentity> unresolvedSids)
	{
		List<SecurityIdentity> list = new List<SecurityIdentity>();
		// Each SID adds one entry: the resolved membership if found, else a placeholder group
		// carrying only the SID, which is also returned as unresolved. A second call appends
		// further entries.
		foreach (SecurityIdentity id in ids)
		{
			if (resolver.TryGetGroupMembership(id.ToSidString(), out var membership))
			{
				GroupMemberships.Add(membership);
				continue;
			}
			list.Add(id);
			GroupMemberships.Add(new GroupMembership(Guid.NewGuid(), new Group(string.Empty, id.ToSidString(), string.Empty)));
		}
		unresolvedSids = list;
	}

	public void Dispose()
	{
	}
}
