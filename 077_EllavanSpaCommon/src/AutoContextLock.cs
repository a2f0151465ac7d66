/*
 * Acquires the lock for its context through the given policy as soon as it is constructed, and
 * releases it on the first Dispose, so a using block scopes the lock.
 */
using System;

namespace Ellavan.Spa.Common
{
	public class AutoContextLock<TContext> : IDisposable
	{
		private readonly TContext context;
		private readonly IContextLockPolicy<TContext> contextLockPolicy;
		private bool disposed;

		public AutoContextLock(IContextLockPolicy<TContext> contextLockPolicy, TContext context)
		{
			this.context = context;
			this.contextLockPolicy = Throw.IfNullElseReturn(contextLockPolicy, "contextLockPolicy");
			Lock();
		}

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			try
			{
				Unlock();
			}
			finally
			{
				// Set even when Unlock throws, so a failed unlock is never retried.
				disposed = true;
			}
		}

		private void Lock()
		{
			contextLockPolicy.Lock(context);
		}

		private void Unlock()
		{
			contextLockPolicy.Unlock(context);
		}
	}
}
