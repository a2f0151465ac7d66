/*
 * Equality comparer that treats two ScEvent objects as the same Modify event when change type,
 * object type and path match and their details form equal sets. Hashing uses only change type,
 * object type and path. Events that differ just in details therefore share a bucket, and Equals
 * tells them apart.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Filters.Comparers
{
	/// <summary>
	/// Compares two ScEvent objects as Modify events.
	/// First compares object type and path.
	/// If they match compares the details.
	/// </summary>
    public class ModifyComparer : IEqualityComparer<ScEvent>
	{
		/// <summary>
		/// One detail comparer instance serves every CompareMembers call; PropertiesFullComparer
		/// keeps no fields.
		/// </summary>
		PropertiesFullComparer _detailsComparer = new PropertiesFullComparer();

        public bool Equals(ScEvent x, ScEvent y)
		{
            if (x == null || y == null)
                return false;

            if (x == y)
                return true;

            try
            {
                // Both events must be Modify. Object type is matched case-sensitively and the path
                // case-insensitively, so "/Root/Item" equals "/root/item".
                if (     x.ChangeType != ChangeType.Modify
                      || x.ChangeType != y.ChangeType
                      || !StringComparer.Ordinal.Equals(x.ObjectType, y.ObjectType)
                      || !StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath)
                      || !CompareMembers(x, y)
                   )
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception raised while reading the events or their details is logged and
                // treated as not equal instead of being passed to the caller.
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Unexpected error while comparing events (x: {0})", e);
                return false;
            }

            return true;
        }

        public int GetHashCode(ScEvent obj)
		{
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // The path is hashed with the same case-insensitive comparer that Equals uses, so
            // equal events hash alike; a null type or path hashes as empty.
            int hCode = (int)obj.ChangeType
                ^ StringComparer.Ordinal.GetHashCode(obj.ObjectType ?? string.Empty)
                ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? string.Empty);

            return hCode.GetHashCode();
		}

        bool CompareMembers(ScEvent a, ScEvent b)
        {
            // Building both sets with PropertiesFullComparer makes SetEquals ignore detail order
            // and repeats: [A, A, B] equals [B, A].
            var detailsA = new HashSet<IScDetail>(a.Details, _detailsComparer);
            var detailsB = new HashSet<IScDetail>(b.Details, _detailsComparer);

            return detailsA.SetEquals(detailsB);
        }
    }
}
