/*
 * Fills a private dictionary lazily, one value per key, and does every read and write under a
 * single lock.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.Threading
{
	public class ThreadSafeMap<TKey,TValue>
	{
		private readonly object _syncLock = new object();
		private readonly IDictionary<TKey, TValue> _map;

		public ThreadSafeMap()
		{
			_map = new Dictionary<TKey, TValue>();
		}

		public TValue AddValueIfNeededAndGet( TKey key, Func<TValue> getValueFunction )
		{
			lock ( this._syncLock )
			{
				if ( !_map.ContainsKey( key ) )
				{
					// The factory runs inside the lock, so two racing callers never both create a
					// value for one key, but other callers wait while it runs; if it throws,
					// nothing is stored.
					_map[key] = getValueFunction();
				}

				return _map[key];
			}
		}

		public void DeleteValue( TKey key )
		{
			lock ( this._syncLock)
			{
				if ( _map.ContainsKey( key ) )
				{
					_map.Remove( key );
				}
			}
		}
	}
}
