/*
 * Decides which ScEvents count as the same add or modify of one object. Two events match when they
 * share ChangeType, ObjectType (exact case) and ObjectPath (any case), the first event is an Add
 * or Modify, and its ObjectType does not start with "isa".
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;


namespace SCMLib.EventAnalysis.Filters.Comparers
{
    /// <summary>
    /// Combines ScEvents as a combiner
    /// </summary>
    public class AddOrRemoveComparer : IEqualityComparer<ScEvent>
    {
        #region IEqualityComparer<ScEvent> Members

        public bool Equals(ScEvent x, ScEvent y)
        {
            if (x == null || y == null)
                return false;

            if (x == y)
            {
                return true;
            }

            // Any exception while reading the fields, such as calling StartsWith on a null
            // ObjectType, makes the pair unequal instead of being thrown to the caller.
            try
            {
                // Skip not applicable
                if (IsNotApplicable(x)) return false;

                if (!(x.ChangeType == ChangeType.Add
                    || x.ChangeType == ChangeType.Modify))
                    return false;

                if (!(x.ChangeType == y.ChangeType
                    && string.Equals(x.ObjectType, y.ObjectType, StringComparison.Ordinal)
                    && string.Equals(x.ObjectPath, y.ObjectPath, StringComparison.OrdinalIgnoreCase)))
                    return false;
            }
            catch (Exception)
            {
                return false; // ignore
            }
            return true;
        }

        public bool IsNotApplicable(ScEvent scEvent)
        {
            return scEvent.ObjectType.StartsWith("isa"); // ignore
        }

        public int GetHashCode(ScEvent obj)
        {
            // XORs the same three fields that Equals compares, hashing ObjectPath
            // case-insensitively so that paths differing only in case fall in the same bucket; a
            // null field hashes as an empty string.
            int hashCode = (int)obj.ChangeType
                        ^ StringComparer.Ordinal.GetHashCode(obj.ObjectType ?? string.Empty)
                        ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? string.Empty);
            return hashCode.GetHashCode();
        }

        #endregion

    }
}
