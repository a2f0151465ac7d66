/*
 * Treats two FsDetail values as equal when their PropName matches under ordinal case-insensitive
 * comparison, so "Size" and "SIZE" collide in sets and dictionaries.
 */
using System;
using System.Collections.Generic;

using FSCRLib.DatabaseManagement.NG;


namespace FSCRLib.AuditArchive
{
	internal class FsDetailNameComparer : IEqualityComparer<FsDetail>
	{
		#region IEqualityComparer<FsDetail> Members

		public bool Equals(FsDetail x, FsDetail y)
		{
			return StringComparer.OrdinalIgnoreCase.Equals(x.PropName, y.PropName);
		}

		public int GetHashCode(FsDetail obj)
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PropName);
		}

		#endregion
	}
}
