using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Data.Snapshot
{
    /// <summary>
    /// Adds change details: a single value's old and new value, or the values added to and
    /// removed from a list (nothing where the lists hold the same values).
    /// </summary>
    public static class DetailsChangeHelper
    {
        public static void Add(ICollection<ChangeDetail> details, string displayName, string name, string oldValue, string newValue)
        {
            details.Add(new SingleChangeDetail(displayName, name, new ChangeItem<string> { OldValue = oldValue, NewValue = newValue }));
        }

        public static void Add(ICollection<ChangeDetail> details, ObjectItemProperty property, string oldValue, string newValue)
        {
            Add(details, property.DisplayName, property.Name, oldValue, newValue);
        }

        public static void Add<T>(ICollection<ChangeDetail> details, IEnumerable<T> oldValues, IEnumerable<T> newValues, string displayName, string name, Func<T, string> toString)
        {
            var oldSet = new HashSet<string>((oldValues ?? Enumerable.Empty<T>()).Select(toString), StringComparer.OrdinalIgnoreCase);
            var newSet = new HashSet<string>((newValues ?? Enumerable.Empty<T>()).Select(toString), StringComparer.OrdinalIgnoreCase);
            var detail = new MultiChangeDetail(displayName, name);
            foreach (var x in newSet.Where(x => !oldSet.Contains(x)))
            {
                detail.Added.Add(x);
            }
            foreach (var x in oldSet.Where(x => !newSet.Contains(x)))
            {
                detail.Removed.Add(x);
            }
            if (detail.Added.Count > 0 || detail.Removed.Count > 0)
            {
                details.Add(detail);
            }
        }

        public static void Add<T>(ICollection<ChangeDetail> details, IEnumerable<T> oldValues, IEnumerable<T> newValues, ObjectItemProperty property, Func<T, string> toString)
        {
            Add(details, oldValues, newValues, property.DisplayName, property.Name, toString);
        }

        public static KeyValuePair<string, string> CreatePair(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// "Name: value; Name: value" in the given culture's list layout.
        /// </summary>
        public static string BuildDetailString(IFormatProvider provider, params KeyValuePair<string, string>[] pairs)
        {
            return string.Join("; ", pairs.Select(x => string.Format(provider, "{0}: {1}", x.Key, x.Value)));
        }
    }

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
