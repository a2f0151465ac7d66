/*
 * Persistent collection of serializable key-value pairs with dictionary-style members: a key set,
 * lookup, containment, and adding or removing by key.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	public interface IPersistentKeyedCollection<TKey, TValue>:IPersistentCollection<SerializableKeyValuePair<TKey, TValue>>
	{
		ICollection<TKey> Keys
		{
			get;
		}

		bool ContainsKey(TKey key);

		bool TryGetValue(TKey key, out TValue value);

		void Add(TKey key, TValue value);

		bool Remove(TKey key);
	}
}
