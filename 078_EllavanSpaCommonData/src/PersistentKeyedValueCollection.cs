/*
 * Keeps a two-level in-memory map from an outer key to values that are indexed by a key the
 * selector takes from each value, and persists the map through the base class and its accessor.
 * Mutations, whether through the per-value methods or the base collection overrides, add to a
 * change counter: a single value counts one and a whole group counts its number of values.
 * SaveCore writes only once the counter reports its limit exceeded, while Flush writes whenever
 * any change is pending. Both paths delete the stored data, save all items and then reset the
 * counter. LoadCore replaces the map wholesale from the stored pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Counter;

namespace Ellavan.Spa.Common.Data
{
    public sealed class PersistentKeyedValueCollection<TKey, TValueKey, TValue> : PersistentKeyedCollection<TKey, ICollection<TValue>>, IPersistentKeyedValueCollection<TKey, TValueKey, TValue>
    {
        private readonly Func<TValue, TValueKey> keySelector;
        /// <summary>
        /// Counts value changes made since the last save; its limit comes from saveChangesLimit.
        /// </summary>
        private readonly ICounterWithLimit counter;
        /// <summary>
        /// Not readonly because LoadCore swaps in a freshly built map.
        /// </summary>
        private IDictionary<TKey, IDictionary<TValueKey, TValue>> items = new Dictionary<TKey, IDictionary<TValueKey, TValue>>();

        public PersistentKeyedValueCollection(ILockPolicy lockPolicy, IDataSetAccessor<SerializableKeyValuePair<TKey, ICollection<TValue>>> accessor, Func<TValue, TValueKey> keySelector, int saveChangesLimit)
            : base(lockPolicy, accessor)
        {
            this.keySelector = keySelector;
            this.counter = Factory.GetCounterWithLimit(saveChangesLimit);
        }

        public void AddOrUpdate(TKey key, TValue value)
        {
            // The inner dictionary is created on first use of key, and the value is stored under
            // keySelector(value); the counter moves even when an existing entry is updated.
            items.GetValueWithCreate(key, CreateDictionary).AddOrUpdate(keySelector(value), value);
            counter.Increment();
        }

        public bool Contains(TKey key, TValueKey valueKey)
        {
            // A null result means no group exists for key, so a missing group and a missing value
            // both give false.
            var valueItems = items.TryGetValue(key, null);

            return valueItems != null && valueItems.ContainsKey(valueKey);
        }

        public bool TryGetValue(TKey key, TValueKey valueKey, out TValue value)
        {
            var valueItems = items.TryGetValue(key, null);

            if (valueItems != null)
            {
                return valueItems.TryGetValue(valueKey, out value);
            }

            value = default(TValue);

            return false;
        }

        public bool Remove(TKey key, TValueKey valueKey)
        {
            var valueItems = items.TryGetValue(key, null);
            // The counter moves only when a value was actually removed, so misses never bring a
            // save closer; an emptied group stays under its key and still shows in GetKeysCore.
            var result = valueItems != null && valueItems.Remove(valueKey);

            if (result)
            {
                counter.Increment();
            }

            return result;
        }

        public void Flush()
        {
            // Saves whenever the counter reports any pending count, without waiting for the limit
            // that SaveCore checks.
            if (counter.HasCount)
            {
                SaveChanges();
            }
        }

        protected override ICollection<TKey> GetKeysCore()
        {
            return this.items.Keys;
        }

        protected override void AddCore(TKey key, ICollection<TValue> value)
        {
            // ToDictionary throws when two values share a selected key, before either items or the
            // counter change.
            var newItems = value.ToDictionary(keySelector);
            this.items.AddOrUpdate(key, newItems);
            // Counts the group's values rather than one per key, so adding three values counts 3.
            this.counter.AddCount(newItems.Count);
        }

        protected override bool ContainsKeyCore(TKey key)
        {
            return this.items.ContainsKey(key);
        }

        protected override bool RemoveCore(TKey key)
        {
            // The group is read before removal so that its size can be counted; an absent key adds
            // 0.
            var valueItems = this.items.ContainsKey(key) ? this.items[key] : null;
            var result = this.items.Remove(key);
            this.counter.AddCount(valueItems != null ? valueItems.Count : 0);

            return result;
        }

        protected override bool TryGetValueCore(TKey key, out ICollection<TValue> value)
        {
            value = null;

            IDictionary<TValueKey, TValue> valueItems;

            var result = this.items.TryGetValue(key, out valueItems);
            if (result)
            {
                // Returns the Values view of the inner dictionary, so later changes to the group
                // show through it.
                value = valueItems.Values;
            }

            return result;
        }

        protected override void LoadCore()
        {
            var newItems = new Dictionary<TKey, IDictionary<TValueKey, TValue>>();
            // The pairs are built into a separate map that is swapped in only after all of them
            // load, so an exception leaves the previous items in place; the counter is untouched,
            // so loading alone never triggers a save.
            LoadItems().ForEach(x => newItems.Add(x.Key, x.Value.ToDictionary(keySelector)));
            this.items = newItems;
        }

        protected override void SaveCore()
        {
            SaveChangesIfLimitExceeded();
        }

        protected override void ClearCore()
        {
            // Summed before Clear, since afterwards nothing is left to count.
            var count = this.items.Values.Sum(x => x.Count);
            this.items.Clear();
            this.counter.AddCount(count);
        }

        protected override void CopyToCore(SerializableKeyValuePair<TKey, ICollection<TValue>>[] array, int arrayIndex)
        {
            // Copying into an array is not offered; callers have to enumerate instead.
            throw new NotSupportedException();
        }

        protected override int GetCountCore()
        {
            // Counts values, not keys: key A with 2 values and key B with 3 give 5.
            return this.items.Sum(x => x.Value.Count);
        }

        protected override bool IsReadOnlyCore()
        {
            return this.items.IsReadOnly;
        }

        #region IEnumerable<KeyValuePair<TKey, ICollection<TValue>> Members Implementation
        
        protected override IEnumerator<SerializableKeyValuePair<TKey, ICollection<TValue>>> GetEnumeratorCore()
        {
            // Wraps the outer enumerator so that each entry comes out as a serializable pair
            // holding the inner Values.
            return new Enumerator(this.items.GetEnumerator());
        }

        #endregion

        #region ICollection<KeyValuePair<TKey, ICollection<TValue>> Members Implementation

        protected override void AddCore(SerializableKeyValuePair<TKey, ICollection<TValue>> item)
        {
            base.AddCore(item);
            this.counter.AddCount(item.Value.Count);
        }

        protected override bool RemoveCore(SerializableKeyValuePair<TKey, ICollection<TValue>> item)
        {
            var result = base.RemoveCore(item);
            this.counter.AddCount(item.Value.Count);

            return result;
        }

        #endregion

        private void SaveChangesIfLimitExceeded()
        {
            if (this.counter.IsLimitExceeded)
            {
                this.SaveChanges();
            }
        }

        private void SaveChanges()
        {
            try
            {
                // The stored data is deleted before all items are saved, so the store is rewritten
                // in full on each save rather than patched.
                this.DeleteByAccessor();
                this.SaveItems();
            }
            finally
            {
                // Reset in finally, so a save that throws also clears the pending count, and the
                // next save waits for new changes.
                this.counter.Reset();
            }
        }

        private static IDictionary<TValueKey, TValue> CreateDictionary()
        {
            return new Dictionary<TValueKey, TValue>();
        }

        #region Types

        private sealed class Enumerator : IEnumerator<SerializableKeyValuePair<TKey, ICollection<TValue>>>
        {
            #region Fields

            private readonly IEnumerator<KeyValuePair<TKey, IDictionary<TValueKey, TValue>>> enumerator;

            #endregion

            #region Constructors

            public Enumerator(IEnumerator<KeyValuePair<TKey, IDictionary<TValueKey, TValue>>> enumerator)
            {
                this.enumerator = enumerator;
                this.Reset();
            }

            #endregion

            #region IEnumerator<SerializableKeyValuePair<TKey, ICollection<TValue>>> Members

            public SerializableKeyValuePair<TKey, ICollection<TValue>> Current
            {
                get
                {
                    var current = this.enumerator.Current;

                    // Built fresh on each read of Current; its value is the inner dictionary's
                    // Values view.
                    return new SerializableKeyValuePair<TKey, ICollection<TValue>>(current.Key, current.Value.Values);
                }
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public bool MoveNext()
            {
                return this.enumerator.MoveNext();
            }

            public void Reset()
            {
                this.enumerator.Reset();
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                this.enumerator.Dispose();
            }

            #endregion
        }

        #endregion
    }
}
