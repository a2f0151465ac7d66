/*
 * Equality comparer built from two caller-supplied delegates; for dictionaries and sets to work,
 * items the equality delegate calls equal must get the same hash.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ALE.Infrastructure.API.Helpers
{
    public class DelegateComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equalsFunc;
        private readonly Func<T, int> _getHashFunc;

        public DelegateComparer(Func<T, T, bool> equalsFunc, Func<T, int> getHashFunc)
        {
            _equalsFunc = equalsFunc;
            _getHashFunc = getHashFunc;
        }

        public bool Equals(T x, T y) => _equalsFunc(x, y);
        public int GetHashCode(T obj) => _getHashFunc(obj);
    }
}
