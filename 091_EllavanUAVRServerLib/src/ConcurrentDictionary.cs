/*
 * Wraps a plain Dictionary so that every read, write, count and enumeration runs inside a lock
 * scope taken from the injected ILockPolicy, either through an AutoLock block or
 * Utils.ExecuteWithLock. Keys and Count return values computed under the lock. Keys is a copied
 * list, so later changes to the dictionary do not show in it. Enumeration keeps its lock scope
 * open for as long as the iterator is running.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.UAVR.ServerLib
{
	public class ConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly ILockPolicy LockPolicy;
		private IDictionary<TKey, TValue> _dictionary;

		public ConcurrentDictionary(ILockPolicy lockPolicy, IEqualityComparer<TKey> comparer)
		{
			LockPolicy = lockPolicy;
			// A null comparer falls back to the default equality comparer for TKey.
			_dictionary = comparer == null
				? new Dictionary<TKey, TValue>()
				: new Dictionary<TKey, TValue>(comparer);
		}

		/// <summary>
		/// ToList copies the keys while the lock is held, so callers iterate a snapshot rather than
		/// the live key collection.
		/// </summary>
		public ICollection<TKey> Keys => Utils.ExecuteWithLock(LockPolicy, () => _dictionary.Keys.ToList());

		public bool TryGetValue(TKey key, out TValue value)
		{
			return TryGetValue(key, out value, v => v);
		}

		/// <summary>
		/// The projection runs inside the lock, so it sees the value as stored at lookup time. On a
		/// miss the factory is not called and value becomes default(T).
		/// </summary>
		public bool TryGetValue<T>(TKey key, out T value, System.Func<TValue, T> getValueFactory)
		{
			if (getValueFactory == null)
				throw new System.ArgumentNullException(nameof(getValueFactory));

			using (new AutoLock(LockPolicy))
			{
				bool result = _dictionary.TryGetValue(key, out TValue val);
				value = result ? getValueFactory(val) : default(T);
				return result;
			}
		}

		public bool ContainsKey(TKey key)
		{
			return Utils.ExecuteWithLock(LockPolicy, () => _dictionary.ContainsKey(key));
		}

		public TValue AddOrUpdate(TKey key, TValue value, System.Func<TKey, TValue, TValue> updateValueFactory)
		{
			using (new AutoLock(LockPolicy))
			{
				// Delegates to the AddOrUpdate extension on the inner dictionary and passes its
				// result through unchanged.
				TValue result = _dictionary.AddOrUpdate(key, value, updateValueFactory);
				return result;
			}
		}

		public bool AddOrUpdate(TKey key, TValue value)
		{
			using (new AutoLock(LockPolicy))
			{
				var result = _dictionary.AddOrUpdate(key, value);
				return result;
			}
		}

		public bool TryRemove(TKey key, out TValue value)
		{
			using (new AutoLock(LockPolicy))
			{
				// The lookup and the removal share one lock scope, so no other caller can change
				// the entry between them.
				bool result = _dictionary.TryGetValue(key, out value);
				if (result)
					_dictionary.Remove(key);
				else
					value = default(TValue);
				return result;
			}
		}

		public bool TryRemove(TKey key)
		{
			return TryRemove(key, out _);
		}

		public int Count => Utils.ExecuteWithLock(LockPolicy, () => _dictionary.Count);

		public void Clear()
		{
			using (new AutoLock(LockPolicy))
			{
				_dictionary.Clear();
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return MakeThreadSafeEnumerator();
		}

		/// <summary>
		/// As an iterator, this enters the using block on the first MoveNext. It leaves the block
		/// only when enumeration finishes or the enumerator is disposed, so the lock is held across
		/// the caller's whole foreach body.
		/// </summary>
		private IEnumerator<KeyValuePair<TKey, TValue>> MakeThreadSafeEnumerator()
		{
			using (new AutoLock(LockPolicy))
				foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
					yield return pair;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return MakeThreadSafeEnumerator();
		}
	}
}
