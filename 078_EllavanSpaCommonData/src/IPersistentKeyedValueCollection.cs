/*
 * Persistent keyed collection whose values are collections of TValue; single inner values are
 * found, tested and removed through a TValueKey, and AddOrUpdate works per key.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Data
{
	public interface IPersistentKeyedValueCollection<TKey, in TValueKey, TValue>:IPersistentKeyedCollection<TKey, ICollection<TValue>>
	{
		void AddOrUpdate(TKey key, TValue value);

		bool TryGetValue(TKey key, TValueKey valueKey, out TValue value);

		bool Contains(TKey key, TValueKey valueKey);

		bool Remove(TKey key, TValueKey valueKey);

		void Flush();
	}
}
