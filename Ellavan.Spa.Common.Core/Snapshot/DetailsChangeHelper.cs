using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Data.Snapshot
{
    /// <summary>
    /// Compares two sorted sequences in one pass.
    /// </summary>
    public static class SortedCollectionUtils
    {
        /// <summary>
        /// Every item of either sequence as a change: only in the old one (removed), only in the new
        /// one (added), or in both (the pair, for the caller to compare).
        /// </summary>
        public static IEnumerable<ChangeItem<T>> GetDifference<T>(IEnumerable<T> oldItems, IEnumerable<T> newItems, IComparer<T> comparer, CancellationToken cancellationToken) where T : class
        {
            return GetDifference(oldItems, newItems, comparer.Compare, null, cancellationToken);
        }

        /// <summary>
        /// As above; pairs that <paramref name="equals"/> finds the same are left out.
        /// </summary>
        public static IEnumerable<ChangeItem<T>> GetDifference<T>(IEnumerable<T> oldItems, IEnumerable<T> newItems, Comparison<T> compare, Func<T, T, bool> equals, CancellationToken cancellationToken) where T : class
        {
            using (var o = oldItems.GetEnumerator())
            using (var n = newItems.GetEnumerator())
            {
                bool hasOld = o.MoveNext(), hasNew = n.MoveNext();
                while (hasOld || hasNew)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int c = !hasOld ? 1 : !hasNew ? -1 : compare(o.Current, n.Current);
                    if (c < 0)
                    {
                        yield return new ChangeItem<T> { OldValue = o.Current };
                        hasOld = o.MoveNext();
                    }
                    else if (c > 0)
                    {
                        yield return new ChangeItem<T> { NewValue = n.Current };
                        hasNew = n.MoveNext();
                    }
                    else
                    {
                        if (equals == null || !equals(o.Current, n.Current))
                        {
                            yield return new ChangeItem<T> { OldValue = o.Current, NewValue = n.Current };
                        }
                        hasOld = o.MoveNext();
                        hasNew = n.MoveNext();
                    }
                }
            }
        }
    }

    public static class EqualityComparers
    {
        public static bool Equals<T>(T x, T y)
        {
            return EqualityComparer<T>.Default.Equals(x, y);
        }
    }
}
