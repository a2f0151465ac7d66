/*
 * Treats two user entries as equal when the user names match ignoring case, the workstations match
 * exactly and the times are equal.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class WhoWhenComparer2 : IEqualityComparer<WhoData>
    {
        #region IEqualityComparer<WhoData> Members

        /// <summary>
        /// Null arguments throw instead of comparing as equal.
        /// </summary>
        public bool Equals(WhoData x, WhoData y)
        {
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");

            return StringComparer.OrdinalIgnoreCase.Equals(x.Who, y.Who) &&
                (x.Workstation == y.Workstation || x.Workstation == null && y.Workstation == null) &&
                x.When == y.When;
        }

        public int GetHashCode(WhoData x)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }

            // The three hashes are combined with XOR, and null strings hash as empty. Hashing the
            // workstation ignoring case still gives workstations that are exactly equal the same
            // hash.
            int hashCode2 = (StringComparer.OrdinalIgnoreCase.GetHashCode((x.Who ?? string.Empty)));
            int hashCode3 = (hashCode2 ^ (StringComparer.OrdinalIgnoreCase.GetHashCode((x.Workstation ?? string.Empty))));
            int hashCode4 = (hashCode3 ^ (x.When.GetHashCode()));
            int hashCode5 = hashCode4.GetHashCode();
            return hashCode5;
        }

        #endregion IEqualityComparer<WhoData> Members
    }
}
