/*
 * Internal collection helpers for building a HashSet, replacing a collection's contents in place,
 * and computing an order-sensitive hash over nested sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    internal static class Utils
    {
        public static HashSet<T> CreateHashSet<T>(IEnumerable<T> collection)
        {
            return new HashSet<T>(collection);
        }

        /// <summary>
        /// Clears source before reading values. If values is source itself, or a lazy query over
        /// it, the result is an empty collection.
        /// </summary>
        public static void Assign<T>(ICollection<T> source, IEnumerable<T> values)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            source.Clear();
            foreach (var value in values)
            {
                source.Add(value);
            }
        }

        /// <summary>
        /// Starts at 19 and folds in each element as hash*31 plus that element's hash, recursing
        /// into nested sequences (strings included) and wrapping on overflow. For the ints 1 then
        /// 2: 19*31+1=590, then 590*31+2=18292. An empty sequence gives 19, and a null element
        /// throws NullReferenceException.
        /// </summary>
        public static int GetHashCodeForAllElements(IEnumerable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            unchecked // Overflow is ok, just wrap
            {
                int hash = 19;
                foreach (var fragment in source)
                {
                    var fragmentAsEnumerable = fragment as IEnumerable;
                    if (fragmentAsEnumerable == null)
                    {
                        hash = hash * 31 + fragment.GetHashCode();
                    }
                    else
                    {
                        hash = hash * 31 + Utils.GetHashCodeForAllElements(fragmentAsEnumerable);
                    }
                }
                return hash;
            }
        }
    }
}
