/*
 * Equality comparer for SharePointPrincipal by Id: the same reference or two nulls are equal, and
 * one null against a non-null is not.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	public class SharePointPrincipalComparerById : EqualityComparer<SharePointPrincipal>
	{
		public override Boolean Equals(SharePointPrincipal x, SharePointPrincipal y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}

			if (null == x || null == y)
			{
				return false;
			}
			else
			{
				// string.Equals here is ordinal and case-sensitive.
				return x.Id.Equals(y.Id);
			}
		}

		public override int GetHashCode(SharePointPrincipal obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// A null Id hashes to 0.
			return (obj.Id != null) ? obj.Id.GetHashCode() : 0;
		}
	}
}
