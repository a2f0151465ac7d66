/*
 * Merges several enumerators into one sequence; when every source yields items in ascending order,
 * the result is ascending too. buffer holds the current head item of each source, grouped under
 * equal keys and kept sorted by the comparer (default ordering when it is null). lastKeys maps a
 * head item back to the enumerator that produced it. MoveNext takes the smallest head and refills
 * from that same source.
 */
using System.Collections.Generic;
using Tracer = Ellavan.Utils.Tracer;

namespace FSCRLib.Streams.Util.Readers
{
	public class EnumeratorMerger<T> : IEnumerator<T>
	{
		private List<IEnumerator<T>> readerList = new List<IEnumerator<T>>();

		private Dictionary<T, IEnumerator<T>> lastKeys;
		private SortedList<T, List<T>> buffer;

		private IComparer<T> comparer;

		public EnumeratorMerger(ICollection<IEnumerator<T>> readerList, IComparer<T> comparer)
		{
			this.readerList.AddRange(readerList);
			this.comparer = comparer;

			lastKeys = new Dictionary<T, IEnumerator<T>>(this.readerList.Count);
			buffer = comparer == null ? new SortedList<T, List<T>>() : new SortedList<T, List<T>>(comparer);
		}

		/// <summary>
		/// Advances every source once and buffers its first item. Sources that are already empty
		/// are skipped and never consulted again.
		/// </summary>
		public void Init()
		{
			if (!_bInited)
			{
				foreach (IEnumerator<T> reader in readerList)
				{
					IEnumerator<T> first = reader;
					List<T> ret;
					
					// get first element of reader
					if (!first.MoveNext())
						continue;

					if (!buffer.TryGetValue(first.Current, out ret))
					{
						var list = new List<T>();
						ret = list;

						buffer[first.Current] = ret;
					}

					ret.Add(first.Current);

					// set up reader for the key
					lastKeys[first.Current] = first;
				}

				_bInited = true;
			}

		}
		#region IEnumerator<T> Members

		public T Current
		{
			get { return _current; }
		}

		object System.Collections.IEnumerator.Current
		{
			get { return _current; }
		}

		#endregion

		#region IEnumerator Members

		public void Reset()
		{
			// Do nothing
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (IEnumerator<T> reader in readerList)
				{
					reader.Dispose();
				}
			}
		}
		#endregion

		#region IEnumerable<T> Members

		private T _current;
		private bool _bInited = false;

		public bool MoveNext()
		{
			Init();

			// Example with sources [1,4] and [2,3]: buffer starts as {1,2}. Returning 1 refills 4,
			// giving {2,4}; returning 2 refills 3, then 3 and 4 follow. Once lastKeys is empty,
			// MoveNext returns false.
			if (lastKeys.Count > 0)
			{
				IEnumerator<T> reader;

				_current = buffer.Values[0][0];

				reader = lastKeys[_current];

				if (buffer.Values[0].Count == 1)
					buffer.RemoveAt(0);
				else
					buffer.Values[0].RemoveAt(0);

				lastKeys.Remove(_current);

				if (reader.MoveNext())
				{
					var key = reader.Current;
					List<T> list;

					if (!buffer.TryGetValue(key, out list))
					{
						list = new List<T>();
						buffer[key] = list;
					}
					list.Add(key);

					lastKeys[key] = reader;
				}
				return true;
			}

			return false;
		}

		#endregion
	}
}
