/*
 * Domain and user name pair passed to the membership tracker.
 */
using System;
using MembershipTracker.Interfaces.Data;

namespace Ellavan.Spa.Core.Membership
{
	using IUser = MembershipTracker.Interfaces.Data.IUser;

	internal class User : IUser
	{
		private string domainName;
		private string userName;

		public string DomainName
		{
			get { return domainName; }
			set { domainName = value; }
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public bool Equals(User other)
		{
			if(ReferenceEquals(null, other)) return false;
			if(ReferenceEquals(this, other)) return true;
			// string.Equals on two strings compares ordinally, so "CORP" and "corp" are different
			// users.
			return string.Equals(DomainName, other.DomainName) && string.Equals(UserName, other.UserName);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as User);
		}

		/// <summary>
		/// XOR of the two field hashes with a null field skipped; swapping domain and user gives
		/// the same hash, which Equals still tells apart.
		/// </summary>
		public override int GetHashCode()
		{
			var result = 17;
			unchecked
			{
				if(DomainName != null)
					result ^= DomainName.GetHashCode();
				if(UserName != null)
					result ^= UserName.GetHashCode();
			}

			return result;
		}
	}
}
