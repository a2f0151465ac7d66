/*
 * Lets several threads share one output conveyer by running Write and Flush under a single private
 * lock. Items from different threads are passed on one at a time and never interleave inside a
 * call. Dispose forwards to the wrapped conveyer when it implements IDisposable, and it does not
 * take the lock.
 */
using System;
using FSCRLib.Streams.Util;

namespace FSCRLib.DataCollectors
{
	internal class ThreadSafeOutput<T> : IOutputConveyer<T>, IDisposable
	{
		internal ThreadSafeOutput(IOutputConveyer<T> outputConveyer)
		{
			this._outputConveyer = outputConveyer;
		}

		public void Write(T item)
		{
			object lockObject = this._lockObject;
			lock (lockObject)
			{
				this._outputConveyer.Write(item);
			}
		}

		public void Flush()
		{
			object lockObject = this._lockObject;
			lock (lockObject)
			{
				this._outputConveyer.Flush();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				IDisposable disposable = this._outputConveyer as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		private readonly IOutputConveyer<T> _outputConveyer;

		private readonly object _lockObject = new object();
	}
}
