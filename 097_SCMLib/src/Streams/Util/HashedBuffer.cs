using System;
using System.Collections.Generic;


namespace SCMLib.Streams.Util
{
	/// <summary>
	/// Size-limited map that keeps insertion order; Push evicts the oldest keys to make room, Set
	/// refuses to grow past the limit.
	/// </summary>
	public class HashedBuffer<TKey, TValue>
	{
		private int queueSize = 0;
		private OrderedHashtable<TKey, TValue> queue;


		public HashedBuffer(int maxBufferSize)
		{
			this.queueSize = maxBufferSize;
			this.queue = new OrderedHashtable<TKey, TValue>();
		}

		public HashedBuffer(int maxBufferSize, IEqualityComparer<TKey> comparer)
		{
			this.queueSize = maxBufferSize;
			this.queue = new OrderedHashtable<TKey, TValue>(comparer);
		}

		protected OrderedHashtable<TKey, TValue> Queue
		{
			get
			{
				return queue;
			}
			set
			{
				this.queue = value;
			}
		}

		protected internal int MaxBufferSize
		{
			get
			{
				return queueSize;
			}
			set
			{
				this.queueSize = value;
			}
		}

		public void Push(TKey key, TValue value)
		{
			// An existing key is only updated, so it never triggers eviction and keeps its
			// original position.
			if (!this.queue.Contains(key) && this.queue.Count == queueSize)
			{
				// Drops oldest entries until one slot is free. With a limit of 3 and keys A,B,C,
				// pushing D removes A and leaves B,C,D.
				Trim(queueSize - 1);
			}

			this.queue.Set(key, value);
		}

		public void Set(TKey key, TValue value)
		{
			// Unlike Push, a new key at the limit throws ArgumentException instead of evicting
			// anything.
			if (!this.queue.Contains(key) && this.queue.Count == MaxSize)
			{
				throw new ArgumentException(
					Funcs.Formatter("çåôáåëÄôö:  üèêîàô ôáëîáçûè ïáñïéïâ (%d)  çëÄÇðëè ñâÄò ëÄëÄåÄðð (%d)",
						queue.Count,
						MaxSize
					));
			}
			this.queue.Set(key, value);
		}

		/// <summary>
		/// Removes the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		public void Remove(TKey key)
		{
			this.queue.Remove(key);
		}

		private void Trim(int toQueueSize)
		{
			while (this.queue.Count > toQueueSize)
			{
				// First is the oldest key still held, so removal always proceeds from the head of
				// the insertion order.
				this.queue.Remove(this.queue.First);
			}
		}

		private void Trim()
		{
			Trim(queueSize);
		}

		public bool Contains(TKey key)
		{
			return this.queue.Contains(key);
		}

		public TValue Get(TKey key)
		{
			return this.queue.Get(key);
		}

		public TKey GetKeyAt(int index)
		{
			return this.queue.GetKeyAt(index);
		}

		/// <summary>
		/// Returns first key of the queue.
		/// </summary>
		public TKey First
		{
			get
			{
				return this.queue.First;
			}
		}

		/// <summary>
		/// Last key of the queue.
		/// </summary>
		public TKey Last
		{
			get
			{
				return this.queue.Last;
			}
		}

		/// <summary>
		/// Size of Buffer
		/// </summary>
		public int Size
		{
			get
			{
				return this.queue.Count;
			}
		}

		/// <summary>
		/// Gets the size of the max.
		/// </summary>
		/// <value>The size of the max.</value>
		public int MaxSize
		{
			get
			{
				return this.queueSize;
			}
		}

		/// <summary>
		/// Gets the buffer.
		/// </summary>
		/// <value>The buffer.</value>
		public IEnumerable<TKey> Buffer
		{
			get
			{
				return this.queue.Keys;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			this.queue.Clear();
		}
	}
}
