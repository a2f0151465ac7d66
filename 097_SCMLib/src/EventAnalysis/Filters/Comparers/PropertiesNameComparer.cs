/*
 * Equality comparer that matches two details of the same type by property name only and ignores
 * values. DetailCombiner uses it to find details that belong to the same property.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Filters.Comparers
{
    internal class PropertiesNameComparer : IEqualityComparer<IScDetail>
    {
        public bool Equals(IScDetail a, IScDetail b)
        {
            if (a == null || b == null)
                return false;

            if (a.DetailType != b.DetailType)
                return false;

            PropertyNameChange ap = a as PropertyNameChange;
            PropertyNameChange bp = b as PropertyNameChange;
            // Details that are not PropertyNameChange never match, even when their types are
            // equal.
            if (ap != null && bp != null)
                return string.Equals(ap.Name, bp.Name);

            return false;
        }

        public int GetHashCode(IScDetail a)
        {
            var hCode = a.DetailType.GetHashCode();

            PropertyNameChange ap = a as PropertyNameChange;
            // Other detail types hash by type alone.
            if (ap != null)
                hCode ^= StringComparer.Ordinal.GetHashCode(ap.Name);

            return hCode;
        }
    }
}
