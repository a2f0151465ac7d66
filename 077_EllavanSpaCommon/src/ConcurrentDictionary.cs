/*
 * Wraps a plain Dictionary so that every public member takes the lock policy before touching it,
 * giving callers a dictionary that several threads can share. Keys, Count and ContainsKey go
 * through Utils.ExecuteWithLock, while lookup, update, removal and enumeration open an AutoLock
 * scope themselves. Both forms use the same lockPolicy instance. The constructors differ only in
 * which lock policy and key comparer they pass to the last one.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;


    public class ConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        #region Fields

        private readonly ILockPolicy lockPolicy;
        private readonly IDictionary<TKey, TValue> items;

        #endregion

        #region Constructors

        public ConcurrentDictionary()
            : this(new MonitorResourceLock(), null)
        {
        }


        public ConcurrentDictionary(IEqualityComparer<TKey> comparer)
            : this(new MonitorResourceLock(), comparer)
        {
        }


        public ConcurrentDictionary(ILockPolicy lockPolicy)
            : this(lockPolicy, null)
        {
        }


        public ConcurrentDictionary(ILockPolicy lockPolicy, IEqualityComparer<TKey> comparer)
        {
            this.lockPolicy = lockPolicy;
            // A null comparer falls back to the dictionary's default equality comparer for TKey.
            this.items = comparer == null ? new Dictionary<TKey, TValue>() : new Dictionary<TKey, TValue>(comparer);
        }

        #endregion

        #region Interface

        public ICollection<TKey> Keys
        {
            get
            {
                // Copies the keys into a new list inside the lock, so the caller gets a snapshot
                // it can iterate after the lock is released, and later changes to the dictionary
                // do not show up in it.
                return Utils.ExecuteWithLock(lockPolicy, () => items.Keys.ToList());
            }
        }


        public bool TryGetValue(TKey key, out TValue value)
        {
            return TryGetValue(key, out value, NoConvert);
        }


        /// <summary>
        /// getValueFactory runs while the lock scope is still open and only on a hit; on a miss it
        /// is not called and value is default(T). The non-generic overload passes NoConvert, so it
        /// returns the stored value unchanged.
        /// </summary>
        public bool TryGetValue<T>(TKey key, out T value, Func<TValue, T> getValueFactory)
        {
            if (getValueFactory == null)
            {
                throw new ArgumentNullException("getValueFactory");
            }

            using (new AutoLock(this.lockPolicy))
            {
                TValue temp;
                bool result = this.items.TryGetValue(key, out temp);
                value = result ? getValueFactory(temp) : default(T);

                return result;
            }
        }


        public bool ContainsKey(TKey key)
        {
            return Utils.ExecuteWithLock(lockPolicy, () => items.ContainsKey(key));
        }


        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "False positive: updateValueFactory is validated")]
        public TValue AddOrUpdate(TKey key, TValue value, Func<TKey, TValue, TValue> updateValueFactory)
        {
            using (new AutoLock(this.lockPolicy))
            {
                return this.items.AddOrUpdate(key, value, updateValueFactory);
            }
        }


        public bool AddOrUpdate(TKey key, TValue value)
        {
            using (new AutoLock(this.lockPolicy))
            {
                return this.items.AddOrUpdate(key, value);
            }
        }


        public bool TryRemove(TKey key, out TValue value)
        {
            using (new AutoLock(this.lockPolicy))
            {
                // Lookup and removal happen in one lock scope, so no other caller can remove or
                // replace the entry between the two steps; on a miss value is default(TValue) and
                // nothing changes.
                bool result = this.items.TryGetValue(key, out value);
                if (result)
                {
                    this.items.Remove(key);
                }
                else
                {
                    value = default(TValue);
                }

                return result;
            }
        }


        public bool TryRemove(TKey key)
        {
            TValue value;
            return TryRemove(key, out value);
        }


        public int Count
        {
            get
            {
                return Utils.ExecuteWithLock(lockPolicy, () => items.Count);
            }
        }


        public void Clear()
        {
            using (new AutoLock(this.lockPolicy))
            {
                this.items.Clear();
            }
        }


        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.GetEnumeratorCore();
        }


        /// <summary>
        /// Being an iterator, this method enters the AutoLock scope only at the first MoveNext and
        /// leaves it when the loop ends or the enumerator is disposed, so it stays open for the
        /// whole body of the caller's foreach.
        /// </summary>
        private IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorCore()
        {
            using (new AutoLock(this.lockPolicy))
            {
                foreach (var i in this.items)
                {
                    yield return i;
                }
            }
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumeratorCore();
        }

        #endregion

        #region	Implementation

        private static TValue NoConvert(TValue value)
        {
            return value;
        }

        #endregion
    }
}
