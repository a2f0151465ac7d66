using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util
{
	/// <summary>
	/// Dictionary plus a doubly linked chain: lookups go through the dictionary, while First, Last
	/// and GetKeyAt follow insertion order.
	/// </summary>
	public class OrderedHashtable<TKey, TValue>
	{

		private Dictionary<TKey, LinkedKeyValue> buffer;

		private LinkedKeyValue firstKeyVal;
		private LinkedKeyValue lastKeyVal;

		protected class LinkedKeyValue
		{
			private TValue _Value;

			public TValue Value
			{
				get { return _Value; }
				set { _Value = value; }
			}

			private TKey _Key;

			public TKey Key
			{
				get { return _Key; }
			}

			private LinkedKeyValue previous;

			public LinkedKeyValue Previous
			{
				get { return previous; }
				set { previous = value; }
			}

			private LinkedKeyValue next;

			public LinkedKeyValue Next
			{
				get { return next; }
				set { next = value; }
			}

			public LinkedKeyValue(TKey key, TValue value)
			{
				_Key = key;
				_Value = value;
			}

		}

		public OrderedHashtable()
		{
			buffer = new Dictionary<TKey, LinkedKeyValue>();
		}

		public OrderedHashtable(IEqualityComparer<TKey> comparer)
		{
			buffer = new Dictionary<TKey, LinkedKeyValue>(comparer);
		}

		protected Dictionary<TKey, LinkedKeyValue> Buffer
		{
			get { return buffer; }
		}

		protected LinkedKeyValue FirstKeyVal
		{
			get { return firstKeyVal; }
			set { firstKeyVal = value; }
		}

		protected LinkedKeyValue LastKeyVal
		{
			get { return lastKeyVal; }
			set { lastKeyVal = value; }
		}

		/// <summary>
		/// Sets the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void Set(TKey key, TValue value)
		{
			LinkedKeyValue item;

			// Re-setting an existing key changes only its value and leaves its place in the chain
			// unchanged.
			if (buffer.TryGetValue(key, out item))
				item.Value = value;
			else
			{
				item = new LinkedKeyValue(key, value);

				// A null tail means the table is empty, so the new node becomes both head and
				// tail.
				if (lastKeyVal == null)
				{
					firstKeyVal = item;
					lastKeyVal = item;
				}
				else
				{
					lastKeyVal.Next = item;
					item.Previous = lastKeyVal;

					lastKeyVal = item;
				}
			}

			buffer[key] = item;
		}

		public void Remove(TKey key)
		{
			LinkedKeyValue linkedKeyValue;

			// Removing a missing key does nothing. Both neighbours are relinked so that head and
			// tail stay correct when the node sits at either end.
			if (buffer.TryGetValue(key, out linkedKeyValue))
			{
				// remove from the chain
				if (linkedKeyValue.Next == null)
					lastKeyVal = linkedKeyValue.Previous;
				else
					linkedKeyValue.Next.Previous = linkedKeyValue.Previous;

				if (linkedKeyValue.Previous == null)
					firstKeyVal = linkedKeyValue.Next;
				else
					linkedKeyValue.Previous.Next = linkedKeyValue.Next;

				// remove the mapping
				buffer.Remove(key);
			}
		}

		/// <summary>
		/// Determines whether [contains] [the specified key].
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>
		/// 	<c>true</c> if [contains] [the specified key]; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(TKey key)
		{
			return buffer.ContainsKey(key);
		}

		/// <summary>
		/// Gets the value by the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public TValue Get(TKey key)
		{
			LinkedKeyValue linkedKeyValue;

			if (buffer.TryGetValue(key, out linkedKeyValue))
			{
				return linkedKeyValue.Value;
			}

			throw new ArgumentOutOfRangeException("òàééÞù âîðìÞîîúÞ ÞàÇðùá");
		}

		/// <summary>
		/// Gets the key at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public TKey GetKeyAt(int index)
		{
			// Negative indexes are not rejected here. The loop walks the chain from the head, so
			// the cost grows with the index.
			if (index >= buffer.Count)
				throw new ArgumentOutOfRangeException("òàééÞù áùéçÄÛÔçùç àÄ åðàöåáÄåûÞÝ");

			LinkedKeyValue head = firstKeyVal;
			for (int i = 0; i != index; ++i)
				head = head.Next;

			return head.Key;
		}

		/// <summary>
		/// Gets the first.
		/// </summary>
		/// <value>The first.</value>
		public TKey First
		{
			// Throws NullReferenceException when the table is empty; Last behaves the same way.
			get { return firstKeyVal.Key; }
		}

		/// <summary>
		/// Gets the last.
		/// </summary>
		/// <value>The last.</value>
		public TKey Last
		{
			get { return lastKeyVal.Key; }
		}

		/// <summary>
		/// Gets the size.
		/// </summary>
		/// <value>The size.</value>
		public int Count
		{
			get { return buffer.Count; }
		}

		/// <summary>
		/// Gets the keys.
		/// </summary>
		/// <value>The keys.</value>
		public IEnumerable<TKey> Keys
		{
			get
			{
				// Returns a snapshot copy, so callers may change the table while iterating. Order
				// follows the dictionary, not the chain.
				return new List<TKey>(buffer.Keys);
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			buffer.Clear();

			// Head and tail must be reset with the dictionary, or the next Set would link onto
			// nodes that are no longer stored.
			firstKeyVal = null;
			lastKeyVal = null;
		}
	}
}
