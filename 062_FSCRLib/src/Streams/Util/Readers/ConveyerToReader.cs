/*
 * Adapts an IInputProvider to IReader so it can be enumerated. Each GetEnumerator call creates a
 * fresh input conveyer from the provider and wraps it in an Enumerator. The Enumerator reads until
 * Read returns null and disposes the conveyer when it is disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FSCRLib.Streams.Util.Readers
{
	public class ConveyerToReader<T> : IReader<T>
	{
		//
		// Private members

		private IInputProvider<T> provider;

		//
		// Constructors

		public ConveyerToReader(IInputProvider<T> input)
		{
			this.provider = input;
		}
 
		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return new Enumerator(provider.CreateInput());
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Nested class - Enumerator

		private sealed class Enumerator : IEnumerator<T>, IDisposable, IEnumerator
		{
			//
			// Private members

			private IDisposableInputConveyer<T> input;

			private T current;
 
			//
			// Construction

			public Enumerator(IDisposableInputConveyer<T> input)
			{
				this.input = input;
			}
 
			#region IEnumerator<T> Members

			public T Current
			{
				get
				{
					return current;
				}
			}
 
			object IEnumerator.Current
			{
				get
				{
					return current;
				}
			}

			public bool MoveNext()
			{
				// A null from Read marks the end of input, so a null item cannot be passed
				// through. After the end is reached, Current keeps the last real item.
				T val = input.Read();
				if (val != null)
				{
					current = val;
					return true;
				}
				return false;
			}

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

			private void Dispose(bool disposing)
			{
				if (disposing)
				{
					input.Dispose();
				}
			}
			#endregion
			#endregion
		}
	}
}
