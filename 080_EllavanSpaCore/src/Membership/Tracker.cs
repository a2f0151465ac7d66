/*
 * Thin owner of an IMembershipHistoryTracker that checks its arguments before passing refresh,
 * lookup and clear calls through, and disposes the inner tracker with itself. The static
 * CreateTrackerCore builds that inner tracker for a forest, database file and account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core;
using MembershipTracker;
using MembershipTracker.AD;
using MembershipTracker.Interfaces.Core;
using MembershipTracker.Interfaces.Data;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Membership
{
	using IUser = MembershipTracker.Interfaces.Data.IUser;

	internal sealed class Tracker : IDisposable
	{
		private readonly IMembershipHistoryTracker membershipFabric;

		public Tracker(IMembershipHistoryTracker membershipFabric)
		{
			// Validated here, so every other member can call the inner tracker without a null
			// check.
			if(membershipFabric == null)
				throw new ArgumentNullException("membershipFabric");
			this.membershipFabric = membershipFabric;
		}

		public IRefreshResult RefreshMembership(IEnumerable<IUser> users)
		{
			if(users == null)
				throw new ArgumentNullException("users");

			return membershipFabric.RefreshMembership(users);
		}

		public IUserMembership GetMembership(IUser user)
		{
			if (user == null)
				throw new ArgumentNullException("user");

			return membershipFabric.GetMembership(user);
		}

		public IUserMembership GetMembership(Guid partitionId)
		{
			return membershipFabric.GetMembership(partitionId);
		}

		public void ClearMembershipHistory()
		{
			membershipFabric.ClearMembershipHistory();
		}

		internal static IMembershipHistoryTracker CreateTrackerCore(string forestName, string databaseFileName, Account account)
		{
			// The database's parent directory is created first. For "C:\data\m.db", "C:\data" is
			// created before the tracker opens the file.
			FileUtils.CreateDirectory(Path.GetDirectoryName(databaseFileName), true);
			// Only the account's user name and password are passed on as directory credentials.
			var adCredentials = new ADCredentials(account.UserName, account.Password);
			return MembershipTrackerCoreFactory.GetForestMembershipTracker(forestName, databaseFileName, adCredentials);
		}

		public void Dispose()
		{
			membershipFabric.Dispose();
		}
	}
}
