/*
 * Extension methods that copy, merge, fill and update HashSet contents, leaving to caller-supplied
 * functions how each element is copied, merged or updated. Lookups call Contains first and then
 * search linearly for the stored element equal to the incoming one. This lets callers reach the
 * instance already held in the set rather than the one passed in.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public static class SetExtensions
    {
        public static HashSet<T> Clone<T>(this HashSet<T> source, Func<T, T> cloneItemStrategy)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Keeping the source comparer keeps the copy's notion of equality. Clones that compare
            // equal under it collapse into one element.
            HashSet<T> result = new HashSet<T>(source.Comparer);

            source.ForEach(i => result.Add(cloneItemStrategy(i)));
            
            return result;
        }

        public static HashSet<T> CloneWithItems<T>(this HashSet<T> source) where T : ICloneable<T>
        {
            return source.Clone(CreateStrategy.CreateClone<T>);
        }

        /// <summary>
        /// Elements missing from dest are copied in through copyElementStrategy. For an element
        /// already there, the stored equal element goes to mergeElementStrategy as its second
        /// argument, along with dest's comparer, so merging edits the existing instance in place.
        /// </summary>
        public static void MergeSet<T>(this HashSet<T> source, HashSet<T> dest, 
                                       Func<T, T> copyElementStrategy, Action<T, T, IEqualityComparer<T>> mergeElementStrategy)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (copyElementStrategy == null)
            {
                throw new ArgumentNullException("copyElementStrategy");
            }

            foreach (var srcItem in source)
            {
                if (!dest.Contains(srcItem))
                {
                    dest.Add(copyElementStrategy(srcItem));
                }
                else
                {
                    dest.Where(i => dest.Comparer.Equals(i, srcItem)).
                         ForEach(i => mergeElementStrategy(srcItem, i, dest.Comparer));
                }
            }
        }

        public static void ForEachForEqualItem<T>(this HashSet<T> source, HashSet<T> other, Action<T, T> exceptItemFunc)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (exceptItemFunc == null)
            {
                throw new ArgumentNullException("exceptItemFunc");
            }

            foreach (var otherItem in other)
            {
                if (source.Contains(otherItem))
                {
                    // Contains has already shown that a match exists, so First finds the stored
                    // instance, which may be a different object from otherItem.
                    T thisItem = source.First(i => source.Comparer.Equals(i, otherItem));
                    exceptItemFunc(thisItem, otherItem);
                }
            }
        }

        public static void AddRange<T>(this HashSet<T> source, IEnumerable<T> collection)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Items already present are ignored, since HashSet.Add returns false for them.
            collection.ForEach(i => source.Add(i));
        }

        public static HashSet<TDest> Transform<TDest, TSource>(this HashSet<TSource> source, Func<TSource, TDest> transformFunc)
        {
            // Uses the default comparer of TDest, not the source's. Two inputs transformed to
            // equal outputs leave one element.
            var result = new HashSet<TDest>();
            source.ForEach(i => result.Add(transformFunc(i)));
            
            return result;
        }

        public static void AddOrUpdateReferenceType<T>(this HashSet<T> source, T value, Action<T, T> updateFunc) where T : class
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (updateFunc == null)
            {
                throw new ArgumentNullException("updateFunc");
            }

            // When the value is present, it is not added; updateFunc(stored, incoming) updates the
            // stored instance in place.
            if (source.Contains(value))
            {
                var other = source.First(i => i.Equals(value));

                updateFunc(other, value);
            }
            else
            {
                source.Add(value);
            }
        }

        public static void AddOrUpdate<T>(this HashSet<T> source, T value, Func<T, T, T> updateFunc) where T : struct
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (updateFunc == null)
            {
                throw new ArgumentNullException("updateFunc");
            }

            // Struct elements cannot be changed in place, so the updated value replaces the stored
            // one. For example, with {3}, adding 3 with (a, b) => a + b removes 3 and adds 6.
            if (source.Contains(value))
            {
                var other = source.First(i => source.Comparer.Equals(i, value));

                value = updateFunc(other, value);
                source.Remove(other);
            }

            source.Add(value);
        }
    }
}
