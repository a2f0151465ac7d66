/*
 * Gives each distinct context value its own monitor, so threads using equal contexts exclude each
 * other while different contexts run in parallel. A dictionary guarded by one object maps each
 * context to a lock object and a count of current holders and waiters. The entry is created on the
 * first Lock and removed when the count drops to zero. Contexts are compared with T's default
 * equality, and all null contexts share one monitor because a dictionary cannot hold null keys.
 */
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.Common.ContextLock
{
    public class CriticalSectionContextLock<T> : IContextLock<T>
    {
        private sealed class LockContextWithCounter
        {
            private readonly object mLockObject = new object();
            private int counter = 0;

            public int GetCounter()
            {
                return this.counter;
            }

            public void SetCounter(int value)
            {
                this.counter = value;
            }

            public object GetLockObject()
            {
                return this.mLockObject;
            }
        }

        public void Lock(T context)
        {
            // Monitor.Enter runs outside the map lock, so a thread waiting here does not block
            // threads locking other contexts. Example: A locks x (count 1), B locks x (count 2,
            // waits), A unlocks (count 1) and B enters, B unlocks (count 0, entry removed).
            System.Threading.Monitor.Enter(GetSyncRoot(context));
        }

        public void Unlock(T context)
        {
            // Must follow a Lock of an equal context on the same thread. An unknown context throws
            // from the dictionary lookup, and Monitor.Exit throws if this thread does not hold the
            // monitor.
            System.Threading.Monitor.Exit(ReleaseSyncRoot(context));
        }

        private object GetSyncRoot(T context)
        {
            if (context == null)
            {
                return syncRootForNull;
            }
            lock (syncRoot)
            {
                if (!syncRootMap.ContainsKey(context))
                {
                    LockContextWithCounter lockContextWitchCounter = new LockContextWithCounter();
                    syncRootMap.Add(context, lockContextWitchCounter);
                }
                LockContextWithCounter lockContextWithCounter = syncRootMap[context];
                int counter = lockContextWithCounter.GetCounter();
                lockContextWithCounter.SetCounter(counter + 1);
                return syncRootMap[context].GetLockObject();
            }
        }

        private object ReleaseSyncRoot(T context)
        {
            if (context == null)
            {
                return syncRootForNull;
            }
            lock (syncRoot)
            {
                LockContextWithCounter lockContextWithCounter = syncRootMap[context];
                int counter = lockContextWithCounter.GetCounter();
                lockContextWithCounter.SetCounter(counter - 1);
                if (lockContextWithCounter.GetCounter() <= 0)
                {
                        syncRootMap.Remove(context);
                }
                return lockContextWithCounter.GetLockObject();
            }
        }

        private readonly object syncRoot;
        private readonly object syncRootForNull;

        private readonly IDictionary<T, LockContextWithCounter> syncRootMap;

        public CriticalSectionContextLock()
        {
            syncRoot = new object();
            syncRootForNull = new object();
            syncRootMap = new System.Collections.Generic.Dictionary<T, LockContextWithCounter>();
        }
    }
}
