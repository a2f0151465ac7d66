/*
 * Replaces a collection's contents with a sequence's items, in order.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public static class CollectionExtensions
    {
        public static void Assign<T>(this ICollection<T> source, IEnumerable<T> values)
        {
            // Both arguments are checked before Clear, so a null argument leaves the collection
            // unchanged.
            if (null == source)
                throw new ArgumentNullException(nameof(source));
            if (null == values)
                throw new ArgumentNullException(nameof(values));

            source.Clear();
            foreach(var value in values)
                source.Add(value);
        }
    }
}
