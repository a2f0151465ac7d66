/*
 * Wraps a snapshot of a dictionary behind IDictionary. Reads delegate to the private copy, and
 * every mutating member throws InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
	// Dictionary is copied to really prevent reference to original dictionary changes.
	public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly IDictionary<TKey, TValue> target;

		public ReadOnlyDictionary(IDictionary<TKey, TValue> target)
		{
			Throw.IfNull(target, "target");
			// The copy uses the default key comparer, not the source's. A source built with a
			// custom comparer, such as a case-insensitive one, can therefore answer lookups
			// differently here.
			this.target = new Dictionary<TKey, TValue>(target);
		}

		public TValue this[TKey key]
		{
			get { return target[key]; }
			// Writes through the indexer fail just as Add does, matching IsReadOnly returning
			// true.
			set { throw GetReadOnlyException(); }
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			throw GetReadOnlyException();
		}

		public void Add(TKey key, TValue value)
		{
			throw GetReadOnlyException();
		}

		public void Clear()
		{
			throw GetReadOnlyException();
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			throw GetReadOnlyException();
		}

		public bool Remove(TKey key)
		{
			throw GetReadOnlyException();
		}

		/// <summary>
		/// Throws itself instead of returning, so the callers' throw statements are never reached;
		/// the outcome is the same InvalidOperationException either way.
		/// </summary>
		private static Exception GetReadOnlyException()
		{
			throw new InvalidOperationException("Dictionary is read only");
		}

		public int Count
		{
			get { return target.Count; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return target.Contains(item);
		}

		public bool ContainsKey(TKey key)
		{
			return target.ContainsKey(key);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			target.CopyTo(array, arrayIndex);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return target.GetEnumerator();
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return target.TryGetValue(key, out value);
		}

		public ICollection<TKey> Keys
		{
			// Returned straight from the private copy. Dictionary's key and value collections are
			// themselves read-only through ICollection, so these cannot alter the snapshot.
			get { return target.Keys; }
		}

		public ICollection<TValue> Values
		{
			get { return target.Values; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)target).GetEnumerator();
		}
	}
}
