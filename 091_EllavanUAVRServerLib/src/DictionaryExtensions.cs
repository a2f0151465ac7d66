/*
 * Extension helpers for IDictionary that insert or update, fetch or create, look up with a
 * default, and copy entries in one call. All of them reject a null dictionary with
 * ArgumentNullException. None takes a lock, so each lookup and the write that follows it are
 * separate steps.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public static partial class DictionaryExtensions
    {
        public static bool AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var exists = source.ContainsKey(key);
            if (exists)
            {
                source[key] = value;
            }
            else
            {
                source.Add(key, value);
            }

            // Returns true when the key was newly added and false when an existing value was
            // overwritten.
            return !exists;
        }

        public static TValue AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue value,
            Func<TKey, TValue, TValue> updateValueFactory)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (updateValueFactory == null)
            {
                throw new ArgumentNullException(nameof(updateValueFactory));
            }

            // On an existing key the factory computes the stored value from the old one, yet the
            // old value is returned; with 5 stored and (k, v) => v + 1, 6 is stored and 5
            // returned, while a new key stores and returns value.
            if (source.TryGetValue(key, out var prevValue))
            {
                source[key] = updateValueFactory(key, prevValue);
            }
            else
            {
                source.Add(key, value);
                prevValue = value;
            }

            return prevValue;
        }

        public static TValue GetValueWithCreate<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
            where TValue : new()
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The new instance is created only on a miss, and that same instance is stored and
            // returned, so later calls get the same object back.
            if (!source.TryGetValue(key, out var returnValue))
            {
                returnValue = new TValue();
                source.Add(key, returnValue);
            }

            return returnValue;
        }

        public static TValue GetValueWithCreate<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
            Func<TValue> createStrategy)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (createStrategy == null)
            {
                throw new ArgumentNullException(nameof(createStrategy));
            }

            if (!source.TryGetValue(key, out var returnValue))
            {
                // createStrategy runs only when the key is missing, so its cost and side effects
                // are paid once per key.
                returnValue = createStrategy();
                source.Add(key, returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns defaultValue when the key is absent instead of throwing as the indexer does.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key,
            TValue defaultValue)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (source.TryGetValue(key, out var returnValue))
            {
                return returnValue;
            }

            return defaultValue;
        }

        public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this Dictionary<TKey, TValue> source,
            Func<KeyValuePair<TKey, TValue>, KeyValuePair<TKey, TValue>> cloneStrategy)
        {
            var source1 = source ?? throw new ArgumentNullException(nameof(source));
            // The copy keeps the source's comparer, so a case-insensitive dictionary stays
            // case-insensitive; if cloneStrategy maps two entries to colliding keys, Add throws
            // ArgumentException.
            var returnValue = new Dictionary<TKey, TValue>(source1.Comparer);
            foreach (var item in source1)
            {
                var newItem = cloneStrategy(item);
                returnValue.Add(newItem.Key, newItem.Value);
            }

            return returnValue;
        }
    }
}
