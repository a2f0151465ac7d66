/*
 * Equality comparer that maps each item to a key and compares the keys with the key type's default
 * comparer, so two orders with the same Id count as equal when the mapping selects Id.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ALE.Infrastructure.API.Helpers
{
    public class RelatedComparer<TSource, TCompare> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TCompare> _getCompareValue;
        private readonly IEqualityComparer<TCompare> _compareValueComparer;
        
        public RelatedComparer(Func<TSource, TCompare> getCompareValue)
        {
            _getCompareValue = getCompareValue;
            _compareValueComparer = EqualityComparer<TCompare>.Default;
        }
        
        public bool Equals(TSource x, TSource y)
            => _compareValueComparer.Equals(_getCompareValue(x), _getCompareValue(y));

        public int GetHashCode(TSource obj)
            => _compareValueComparer.GetHashCode(_getCompareValue(obj));
    }
}
