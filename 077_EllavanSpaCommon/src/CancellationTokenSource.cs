/*
 * A cancellation flag that can also be waited on. Cancel sets a volatile flag and, if the event
 * already exists, signals it. The internal WaitHandle creates a manual-reset event on first use
 * and sets it at once if cancellation came first. Token wraps this source in a new
 * CancellationToken on each read.
 */
using System;
using System.Threading;

namespace Ellavan.Spa.Common
{
	public sealed class CancellationTokenSource : IDisposable
	{
		private ManualResetEvent kernelEvent;
		private volatile bool isCancellationRequested;

		public CancellationTokenSource()
			: this(false)
		{
		}

		internal CancellationTokenSource(bool isCanceled)
		{
			isCancellationRequested = isCanceled;
		}

		#region Properties
		public bool IsCancellationRequested
		{
			get
			{
				return isCancellationRequested;
			}
		}

		public CancellationToken Token
		{
			get
			{
				return new CancellationToken(this);
			}
		}
		#endregion

		public void Cancel()
		{
			if (IsCancellationRequested)
			{
				return;
			}

			// The flag is set before the event is checked, so a WaitHandle getter running at the
			// same time either finds the event already set here or sees the flag and sets the
			// event itself.
			isCancellationRequested = true;

			if (kernelEvent != null)
			{
				kernelEvent.Set();
			}
		}

		internal WaitHandle WaitHandle
		{
			get
			{
				if (this.kernelEvent != null)
				{
					return this.kernelEvent;
				}

				//! No sync needed to create wait handle
				ManualResetEvent kernelEvent = new ManualResetEvent(false);
				// Two threads can race here and each build an event. Only the first one published
				// is kept, and the loser disposes its own copy.
				if (Interlocked.CompareExchange(ref this.kernelEvent, kernelEvent, null) != null)
				{
					kernelEvent.Dispose();
				}

				// This is needed because a Cancel that ran before the event was published found
				// nothing to set.
				if (IsCancellationRequested)
				{
					// release all waiters
					this.kernelEvent.Set();
				}

				return this.kernelEvent;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (kernelEvent != null)
			{
				kernelEvent.Close();
				kernelEvent = null;
			}
		}

		#endregion IDisposable Members
	}
}
