/*
 * ScEvent objects are equal only when their ChangeType matches and their ObjectPath matches
 * ignoring case. The hash XORs the case-insensitive path hash with the ChangeType hash, so equal
 * events hash alike.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events
{
    internal class ByPathAndType : IEqualityComparer<ScEvent>
    {
        public bool Equals(ScEvent x, ScEvent y)
        {
            return (x.ChangeType == y.ChangeType)
                   && (StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath));
        }

        public int GetHashCode(ScEvent obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath)
                ^ obj.ChangeType.GetHashCode();
        }
    }
}
