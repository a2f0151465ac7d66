/*
 * Holds at most one lazily computed value with a separate cached flag, so null or default(T) can
 * be cached as a real value. Reading Value before anything is cached throws
 * InvalidOperationException; Reset returns to the empty state.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.Helper
{
    public class Cache<T>
    {
        private T cachedValue;
        private bool isCached;

        public bool IsCached
        {
            get
            {
                return isCached;
            }
        }

        public T Value
        {
            get
            {
                if (!isCached)
                    throw new InvalidOperationException("No cached value");
                return cachedValue;
            }
            set
            {
                cachedValue = value;
                isCached = true;
            }
        }

        public void Reset()
        {
            cachedValue = default(T);
            isCached = false;
        }

        public T CacheValueIfNeededAndGet(Func<T> getValueFunction)
        {
            // The factory runs only when nothing is cached; if it throws, nothing is stored and
            // the next call tries again.
            if (!isCached)
                Value = getValueFunction.Invoke();
            return Value;
        }
    }
}
