/*
 * Wraps an IDictionary so that every member takes the same private lock before it touches the
 * dictionary, which makes each single operation atomic on a shared map. Members go through one of
 * the two WithinLock helpers, except TryGetValue, which locks directly because a lambda cannot
 * capture an out parameter. Enumeration copies the pairs into a list under the lock and then walks
 * that snapshot outside it. A sequence of calls, such as ContainsKey then Add, is not atomic as a
 * whole.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.Threading
{
	public class ThreadSafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly object _syncLock = new object();
		/// <summary>
		/// Protected only when reached through this wrapper; code that keeps its own reference to a
		/// dictionary passed to the constructor bypasses the lock.
		/// </summary>
		private readonly IDictionary<TKey, TValue> _dictionary;

		public int Count
		{
			get
			{
				return this.WithinLock<int>(() => this._dictionary.Count);
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return this.WithinLock<bool>(() => this._dictionary.IsReadOnly);
			}
		}

		public ICollection<TKey> Keys
		{
			get
			{
				// The lock covers only fetching the collection; the caller reads it afterwards
				// outside the lock.
				return this.WithinLock<ICollection<TKey>>(() => this._dictionary.Keys);
			}
		}

		public ICollection<TValue> Values
		{
			get
			{
				return this.WithinLock<ICollection<TValue>>(() => this._dictionary.Values);
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				return this.WithinLock<TValue>(() => this._dictionary[key]);
			}
			set
			{
				// The assignment expression yields the value, so the generic WithinLock overload
				// can be used; the result is discarded.
				this.WithinLock<TValue>(() => (this._dictionary[key] = value));
			}
		}

		public ThreadSafeDictionary()
			: this(new Dictionary<TKey, TValue>())
		{
		}

		public ThreadSafeDictionary(IDictionary<TKey, TValue> dictionary)
		{
			this._dictionary = dictionary;
		}

		public bool TryGetValue( TKey key, out TValue value )
		{
			lock ( this._syncLock )
			{
				return this._dictionary.TryGetValue( key, out value );
			}
		}

		public void Clear()
		{
			this.WithinLock( () => this._dictionary.Clear() );
		}

		public bool Remove( TKey key )
		{
			return this.WithinLock<bool>( () => this._dictionary.Remove( key ) );
		}

		public bool ContainsKey( TKey key )
		{
			return this.WithinLock<bool>( () => this._dictionary.ContainsKey( key ) );
		}

		public void Add( TKey key, TValue value )
		{
			this.WithinLock( () => this._dictionary.Add( key, value ) );
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.WithinLock<List<KeyValuePair<TKey, TValue>>>( () => new List<KeyValuePair<TKey, TValue>>( this._dictionary ) ).GetEnumerator();
		}

		public void Add( KeyValuePair<TKey, TValue> item )
		{
			this.WithinLock( () => this._dictionary.Add( item ) );
		}

		public bool Remove( KeyValuePair<TKey, TValue> item )
		{
			return this.WithinLock<bool>( () => this._dictionary.Remove( item ) );
		}

		public bool Contains( KeyValuePair<TKey, TValue> item )
		{
			return this.WithinLock<bool>( () => this._dictionary.Contains( item ) );
		}

		public void CopyTo( KeyValuePair<TKey, TValue>[] array, int arrayIndex )
		{
			this.WithinLock( () => this._dictionary.CopyTo( array, arrayIndex ) );
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		private void WithinLock( Action action )
		{
			lock ( this._syncLock )
			{
				action();
			}
		}

		private T WithinLock<T>( Func<T> func )
		{
			lock ( this._syncLock )
			{
				return func();
			}
		}
	}
}
