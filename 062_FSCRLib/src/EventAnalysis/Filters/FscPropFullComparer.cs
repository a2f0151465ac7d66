/*
 * Treats two FsDetail objects as equal only when PropName, NewVal and OldVal all match with
 * ordinal, case-sensitive comparison, and hashes the same three strings.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
    /// <summary>
    /// Compares two FSC properties by:
    /// Name, NewVal and OldVal
    /// </summary>
    public class FscPropFullComparer : IEqualityComparer<FsDetail>
    {
        #region IEqualityComparer<FSCDET> Members

        public bool Equals(FsDetail x, FsDetail y)
        {
            if (x == null || y == null)
            {
                // Either argument being null, even both, gives false.
                return false;
            }

            if (string.Equals(x.PropName, y.PropName) &&
                string.Equals(x.NewVal, y.NewVal) &&
                string.Equals(x.OldVal, y.OldVal))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(FsDetail obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // A null NewVal or OldVal hashes as the empty string, so a null and an empty value
            // share a hash while Equals still tells them apart.
            var hash = StringComparer.Ordinal.GetHashCode(obj.PropName) ^
                       StringComparer.Ordinal.GetHashCode(obj.NewVal ?? string.Empty) ^
                       StringComparer.Ordinal.GetHashCode(obj.OldVal ?? string.Empty);

            // hash is already an int, and GetHashCode on an int returns it unchanged.
            return hash.GetHashCode();
        }

        #endregion
    }
}
