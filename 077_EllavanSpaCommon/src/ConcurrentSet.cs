using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Represents thread-safe version of a HashSet.
    /// </summary>
    public class ConcurrentSet<T>: IEnumerable<T>
    {
        private readonly ILockPolicy lockPolicy;
        private readonly HashSet<T> items;


        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSet&lt;T&gt;"/> class.
        /// </summary>
        public ConcurrentSet()
            : this(new MonitorResourceLock(), EqualityComparer<T>.Default)
        {            
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSet&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        public ConcurrentSet(IEqualityComparer<T> comparer)
            : this(new MonitorResourceLock(), comparer)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentSet&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="lockPolicy">The lock policy.</param>
        /// <param name="comparer">The comparer.</param>
        public ConcurrentSet(ILockPolicy lockPolicy, IEqualityComparer<T> comparer)
        {
            this.lockPolicy = lockPolicy;
            items = new HashSet<T>(comparer);
        }


        public bool Contains(T value)
        {
            // Every operation takes the shared lock policy, so a no-op policy removes all thread
            // safety.
            return Utils.ExecuteWithLock(lockPolicy, () => items.Contains(value));
        }


        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>True</c> if value was added; otherwise <c>False</c>.
        /// </returns>
        public bool Add(T value)
        {
            return Utils.ExecuteWithLock(lockPolicy, () => items.Add(value));
        }


        /// <summary>
        /// Whether anything was removed is discarded.
        /// </summary>
        public void Remove(T value)
        {
            Utils.ExecuteWithLock(lockPolicy, () => items.Remove(value));
        }


        public IEnumerator<T> GetEnumerator()
        {
            return GetEnumeratorCore();
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumeratorCore();
        }


        /// <summary>
        /// The lock is taken on the first MoveNext, not when the enumerator is created, and is held
        /// until enumeration finishes or the enumerator is disposed. Adding or removing from the
        /// same thread during the loop invalidates the HashSet enumerator, and other threads block
        /// until it ends.
        /// </summary>
        private IEnumerator<T> GetEnumeratorCore()
        {
            using (new AutoLock(lockPolicy))
            {
                foreach (var item in items)
                {
                    yield return item;
                }
            }
        }
    }
}
