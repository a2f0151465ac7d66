using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Filters.Comparers
{
	/// <summary>
	/// Compares two SubjectData objects.
	///
	/// Who members are compared according to their accuracy.
	///
	/// When members are compared with the comparer provided in constructor,
	/// by default with accuracy to seconds.
	/// </summary>
    internal class WhoWhenComparer : IEqualityComparer<SubjectData>
	{
		IComparer<DateTime> _dateTimeCmp;

		public WhoWhenComparer()
		{
			_dateTimeCmp = new SameSecondComparer();
		}
		public WhoWhenComparer(IComparer<DateTime> cmp)
		{
			// The caller's comparer is stored as given, with no null check.
			_dateTimeCmp = cmp;
		}

        public bool Equals(SubjectData a, SubjectData b)
		{
			if (a == null)
				throw new ArgumentNullException(nameof(a));

			if (b == null)
				throw new ArgumentNullException(nameof(b));

			if (!SameWho(a, b))
				return false;

			if (_dateTimeCmp.Compare(a.When, b.When) != 0)
				return false;

			return true;
		}

        public int GetHashCode(SubjectData a)
		{
			if (a == null)
				throw new ArgumentNullException(nameof(a));

			// When is left out of the hash because the comparer treats nearby times as equal; only
			// Who can be hashed consistently.
			return GetWhoHashCode(a.Who, a.WhoAccuracy);
		}

		/// <summary>
		/// Compares collections holding at most one subject each.
		/// Who members are always compared.
		/// If makeSecondsAccurate is set then When members are compared with accuracy to seconds.
		/// </summary>
		internal static bool SameWhoWhen(ICollection<SubjectData> a, ICollection<SubjectData> b, bool makeSecondsAccurate = true, bool compareWho = true)
        {
            // Two empty collections match; more than one subject on either side, or one empty
            // side, never matches.
            if (a.Count == 0 && b.Count == 0)
                return true;

            if (a.Count > 1 || b.Count > 1)
                return false;

            if (a.Count != b.Count)
                return false;

            var ax = a.FirstOrDefault();
            var bx = b.FirstOrDefault();

            if (!SameWho(ax, bx))
                return false;

            // compareWho is passed as SameSeconds' second-accuracy flag, not used to skip the Who
            // check, which always runs.
            if (makeSecondsAccurate && !SameSecondComparer.SameSeconds(ax.When, bx.When, compareWho))
                return false;

            return true;
        }

        internal static bool SameWho(SubjectData a, SubjectData b)
        {
            // Domain and User accuracies match on accuracy alone; only Precise compares the names,
            // ignoring case. Unknown accuracies never match.
            if (a.WhoAccuracy != b.WhoAccuracy)
                return false;

            switch (a.WhoAccuracy)
            {
                case PropertyAccuracy.Precise:
                    return StringComparer.OrdinalIgnoreCase.Equals(a.Who, b.Who);
                case PropertyAccuracy.Domain:
                case PropertyAccuracy.User:
                    break;
                default:
                    return false;
            }

            return true;
        }

        internal static int GetWhoHashCode(string who, PropertyAccuracy whoAccuracy)
        {
            int hashCode = whoAccuracy.GetHashCode();
            // The name is hashed only for Precise, mirroring SameWho, ignoring case.
            if (whoAccuracy == PropertyAccuracy.Precise)
            {
                hashCode ^= StringComparer.OrdinalIgnoreCase.GetHashCode(who ?? string.Empty);
            }
            return hashCode;
        }
    }
}
