/*
 * Takes the given lock on construction and releases it on Dispose, so a using block holds the lock
 * for its body.
 */
using System;

namespace SCMLib.StateInTime.Library.Common.Lock
{
	public class AutoLock : IDisposable
	{
		private readonly ILock thisLock;

		public AutoLock(ILock lockObject)
		{
			if (lockObject == null)
				throw new System.ArgumentNullException("lockObject");

			this.thisLock = lockObject;
			this.thisLock.Lock();
		}

		public void Dispose()
		{
			this.thisLock.Unlock();
		}
	}
}
