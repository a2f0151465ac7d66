/*
 * Treats two ScEvent objects as equal when their ObjectPath values match under ordinal,
 * case-insensitive comparison; the hash uses the same comparer, so it agrees with equality.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events
{
    internal class ByPath : IEqualityComparer<ScEvent>
    {
        public bool Equals(ScEvent x, ScEvent y)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath);
        }

        public int GetHashCode(ScEvent obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath);
        }
    }
}
