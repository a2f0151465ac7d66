using System;
using System.Collections.Generic;
using MembershipTracker.Interfaces.Data;

namespace Ellavan.Spa.Core.Membership
{
	/// <summary>
	/// Fallback used when the forest name or the tracker is not available: it returns empty results
	/// and does nothing on clear or dispose.
	/// </summary>
	internal sealed class NullMembershipProvider : IMembershipProvider, IDisposable
	{
		public IDictionary<string, IUserMembership> CollectMemberships(HashSet<string> allAuditors)
		{
			return new Dictionary<string, IUserMembership>();
		}

		public IDictionary<string, IUserMembership> GetMemberships(HashSet<string> allAuditors)
		{
			return new Dictionary<string, IUserMembership>();
		}

		public IUserMembership GetMembership(Guid partitionId)
		{
			return null;
		}

		public void ClearMembershipHistory()
		{
		}

		public void Dispose()
		{
		}
	}
}
