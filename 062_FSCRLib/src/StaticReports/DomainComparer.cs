/*
 * Compares Active Directory domains by the Guid of their directory entries, falling back to
 * case-insensitive names if reading an entry throws. Equals returns false when either side is
 * null, even when both are, while GetHashCode throws.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace FSCRLib.StaticReports
{
	internal class DomainComparer : IEqualityComparer<Domain>
	{
		public bool Equals(Domain x, Domain y)
		{
			if (x == null)
			{
				return false;
			}
			if (y == null)
			{
				return false;
			}
			try
			{
				return object.Equals(x.GetDirectoryEntry().Guid, y.GetDirectoryEntry().Guid);
			}
			catch (Exception)
			{
				return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
			}
		}

		public int GetHashCode(Domain domain)
		{
			if (domain == null)
			{
				throw new ArgumentNullException(v.mv(912314412));
			}
			try
			{
				return domain.GetDirectoryEntry().Guid.GetHashCode();
			}
			catch (Exception)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(domain.Name);
			}
		}
	}
}
