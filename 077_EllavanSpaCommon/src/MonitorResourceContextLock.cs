/*
 * Gives each distinct context value its own Monitor object, created on the first Lock and
 * discarded once its count of outstanding users returns to zero. Null contexts share one fixed
 * object instead. A private lock guards the dictionary and the counts, while the per-context
 * Monitor is entered outside that lock. Waiting on one context therefore never blocks bookkeeping
 * for the others.
 */
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Spa.Common
{
	public class MonitorResourceContextLock<T> : IContextLockPolicy<T>
	{
		private readonly object synchronization;
		private readonly object nullContextSynchronization;
		private readonly IDictionary<T, SynchronizationWithCount> contextToSynchronizationMap;

		public MonitorResourceContextLock()
		{
			synchronization = new object();
			nullContextSynchronization = new object();
			contextToSynchronizationMap = new Dictionary<T, SynchronizationWithCount>();
		}

		public void Lock(T context)
		{
			Monitor.Enter(GetSynchronizationToEnter(context));
		}

		public void Unlock(T context)
		{
			Monitor.Exit(GetSynchronizationToExit(context));
		}

		private object GetSynchronizationToEnter(T context)
		{
			if (context == null)
			{
				return nullContextSynchronization;
			}

			lock (synchronization)
			{
				if (!contextToSynchronizationMap.ContainsKey(context))
				{
					contextToSynchronizationMap.Add(context, new SynchronizationWithCount());
				}
				// The count is incremented before the caller waits, so a waiting thread keeps the
				// entry alive while the holder unlocks.
				contextToSynchronizationMap[context].Count++;
				return contextToSynchronizationMap[context].Synchronization;
			}
		}

		private object GetSynchronizationToExit(T context)
		{
			if (context == null)
			{
				return nullContextSynchronization;
			}

			lock (synchronization)
			{
				// Unlocking a context that has no entry throws KeyNotFoundException here.
				SynchronizationWithCount synchronizationWithCount = contextToSynchronizationMap[context];
				synchronizationWithCount.Count--;
				if (synchronizationWithCount.Count <= 0)
				{
					contextToSynchronizationMap.Remove(context);
				}
				return synchronizationWithCount.Synchronization;
			}
		}

		private class SynchronizationWithCount
		{
			private readonly object synchronization;

			public SynchronizationWithCount()
			{
				synchronization = new object();
			}

			public int Count { get; set; }

			public object Synchronization => synchronization;
		}
	}
}
