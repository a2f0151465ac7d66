/*
 * Treats two FsDetail objects as equal when their PropName strings match with ordinal,
 * case-sensitive comparison. Sets of details keyed by it hold one detail per property name.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Comparer to compare details by property name
    /// Name is Ordinal equal
    /// </summary>
    public class FscPropByNameComparer : IEqualityComparer<FsDetail>
    {
        #region IEqualityComparer<FsDetail> Members

        public bool Equals(FsDetail x, FsDetail y)
        {
            // A null on either side, including both null, counts as unequal.
            if (x == null || y == null)
            {
                return false;
            }
            else
            {
                return string.Equals(x.PropName, y.PropName);
            }
        }

        public int GetHashCode(FsDetail obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            else
            {
                // Ordinal hashing agrees with the ordinal string.Equals above; a null PropName
                // makes this call throw.
                return StringComparer.Ordinal.GetHashCode(obj.PropName);
            }
        }

        #endregion
    }
}
