/*
 * Computes a one-sided set difference, returning the left items that match no right item. Matching
 * uses either a caller-supplied equality callback or an IComparer.
 */
namespace UAVR.Common
{
    using System.Collections.Generic;

    public static class ListHelpers
    {
        public static List<T> SetDifference<T>(IEnumerable<T> leftCollection, IEnumerable<T> rightCollection, EqualityCompareHandler<T> compareCallback)
        {
            List<T> list = new List<T>();
            // The right side is copied into a list once so it can be searched for every left item.
            // Cost grows with the left count times the right count.
            List<T> list2 = new List<T>(rightCollection);
            using (IEnumerator<T> enumerator = leftCollection.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    T Obj = enumerator.Current;
                    // Left order and left duplicates are kept: left {1,1,3} minus right {3} gives
                    // {1,1}.
                    if (!list2.Exists(a => compareCallback(Obj, a)))
                    {
                        list.Add(Obj);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Two items count as equal when the comparer returns zero.
        /// </summary>
        public static List<T> SetDifference<T>(IEnumerable<T> leftCollection, IEnumerable<T> rightCollection, IComparer<T> cmp) => 
            SetDifference<T>(leftCollection, rightCollection, (a, b) => cmp.Compare(a, b) == 0);

        public delegate bool EqualityCompareHandler<T>(T left, T right);
    }
}
