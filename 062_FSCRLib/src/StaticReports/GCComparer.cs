/*
 * Compares global catalogs by the Guid of their directory entries, falling back to
 * case-insensitive names if getting an entry throws. GetHashCode uses the same fallback, so a
 * catalog whose entry cannot be read hashes by name. A null argument makes Equals return false and
 * GetHashCode throw.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace FSCRLib.StaticReports
{
	internal class GCComparer : IEqualityComparer<GlobalCatalog>
	{
		public bool Equals(GlobalCatalog x, GlobalCatalog y)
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

		public int GetHashCode(GlobalCatalog catalog)
		{
			if (catalog == null)
			{
				throw new ArgumentNullException(v.mv(912314586));
			}
			try
			{
				return catalog.GetDirectoryEntry().Guid.GetHashCode();
			}
			catch (Exception)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(catalog.Name);
			}
		}
	}
}
