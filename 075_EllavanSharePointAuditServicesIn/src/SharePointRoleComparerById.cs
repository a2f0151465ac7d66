/*
 * Equality comparer for SharePointRole by Id; unlike the principal comparer, any null argument
 * yields false, even when both are null.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	public class SharePointRoleComparerById : EqualityComparer<SharePointRole>
	{
		public override Boolean Equals(SharePointRole x, SharePointRole y)
		{
			if (x == null || y == null)
			{
				return false;
			}
			else
			{
				return x.Id.Equals(y.Id);
			}
		}

		public override int GetHashCode(SharePointRole obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			return obj.Id.GetHashCode();
		}
	}
}
