/*
 * Wraps an input conveyer so Read calls from several threads run one at a time under a private
 * lock. Each caller gets a whole item. Disposing forwards to the wrapped conveyer when it
 * implements IDisposable.
 */
using System;
using FSCRLib.Streams.Util;

namespace FSCRLib.DataCollectors
{
	internal class ThreadSafeInput<T> : DisposableInputConveyer<T>
	{
		internal ThreadSafeInput(IInputConveyer<T> inputConveyer)
		{
			this._inputConveyer = inputConveyer;
		}

		public override T Read()
		{
			object lockObject = this._lockObject;
			T result;
			lock (lockObject)
			{
				result = this._inputConveyer.Read();
			}
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IDisposable disposable = this._inputConveyer as IDisposable;
				if (disposable != null)
				{
					// This lock is taken on the wrapped object itself, not on _lockObject.
					lock (disposable)
					{
						disposable.Dispose();
					}
				}
			}
		}

		private readonly IInputConveyer<T> _inputConveyer;

		private readonly object _lockObject = new object();
	}
}
