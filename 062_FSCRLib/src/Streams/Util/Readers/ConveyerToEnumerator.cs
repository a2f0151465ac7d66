using System;
using System.Collections;
using System.Collections.Generic;

using Tracer = Ellavan.Utils.Tracer;

namespace FSCRLib.Streams.Util.Readers
{
	/// <summary>
	/// Allows using IInputProvider in IEnumerator-based constructs (like foreach loop).
	/// WARNING! Do not use Reset() method.
	/// </summary>
	public class ConveyerToEnumerator<T> : IEnumerator<T>
	{
		//
		// Private fields

		private IInputConveyer<T> input;

		private T current;
 
		//
		// Constructor

		public ConveyerToEnumerator(IInputConveyer<T> input)
		{
			this.input = input;
		}

		//
		// Implementation and interface members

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

		/// <summary>
		/// A null Read result marks the end of input, so null items cannot be passed through and
		/// value-type inputs never end.
		/// </summary>
		public bool MoveNext()
		{
			current = input.Read();
			return current != null;
		}

		/// <summary>
		/// Position cannot be rewound; Reset leaves the enumerator where it is.
		/// </summary>
		public void Reset()
		{
			// Do nothing here
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The input is disposed only if it implements IDisposable.
			IDisposable input = this.input as IDisposable;
			if (disposing)
			{
				if (input != null)
					input.Dispose();
			}
		}

		#endregion
	}
}
