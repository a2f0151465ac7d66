using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public static class MapExtensions
    {
        /// <summary>
        /// The key's value, or the type's default where the key is missing.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
        {
            return source.TryGetValue(key, default(TValue));
        }

        /// <summary>
        /// Makes the collection hold the one item.
        /// </summary>
        public static void Assign<T>(this ICollection<T> target, T item)
        {
            target.Clear();
            target.Add(item);
        }

        /// <summary>
        /// The items as the type they also are.
        /// </summary>
        public static IEnumerable<TResult> SafeCast<TSource, TResult>(this IEnumerable<TSource> source) where TSource : TResult
        {
            foreach (var x in source)
            {
                yield return x;
            }
        }
    }
}
