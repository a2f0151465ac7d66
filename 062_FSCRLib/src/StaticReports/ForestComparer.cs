/*
 * Compares forests by name alone, ignoring case, and hashes with the same case-insensitive
 * comparer so equal forests hash alike. Equals is false if either argument is null, and
 * GetHashCode throws for null.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace FSCRLib.StaticReports
{
	internal class ForestComparer : IEqualityComparer<Forest>
	{
		public bool Equals(Forest x, Forest y)
		{
			if (x == null)
			{
				return false;
			}
			if (y == null)
			{
				return false;
			}
			return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(Forest forest)
		{
			if (forest == null)
			{
				throw new ArgumentNullException(v.mv(912314577));
			}
			return StringComparer.OrdinalIgnoreCase.GetHashCode(forest.Name);
		}
	}
}
