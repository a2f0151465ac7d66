/*
 * Uses an EventWaitHandle as a lock: Lock waits until the handle is signaled and Unlock signals
 * it; with auto reset, one waiter passes per signal.
 */
using System;
using System.Threading;

namespace Ellavan.UAVR.ServerLib
{
	public sealed class EventWrapper : ILockPolicy, IDisposable
	{
		private readonly EventWaitHandle _handle;

		public EventWrapper(bool initialState, EventResetMode mode)
		{
			_handle = new EventWaitHandle(initialState, mode);
		}

		public void Lock()
		{
			_handle.WaitOne();
		}

		public void Unlock()
		{
			_handle.Set();
		}

		public void Dispose()
		{
			_handle.Close();
		}
	}
}
