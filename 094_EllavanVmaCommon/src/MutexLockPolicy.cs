/*
 * Lock policy backed by a mutex, which is shared across processes when a name is given. The mutex
 * starts unowned, and Lock waits for it with no timeout.
 */
using System;
using System.Threading;
using Ellavan.Spa.Common;

namespace Ellavan.Vma.Common
{
    public sealed class MutexLockPolicy : ILockPolicy, IDisposable
    {
        private bool handleAbondedException;

        private readonly Mutex mutex;

        public MutexLockPolicy(string name = null)
        {
            mutex = new Mutex(false, name);
            HandleAbondedException = true;
        }

        public bool HandleAbondedException
        {
            get { return handleAbondedException; }
            set { handleAbondedException = value; }
        }

        public void Lock()
        {
            try
            {
                var lockResult = mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex still passes ownership to the waiting thread, so returning
                // treats the lock as held.
                if (HandleAbondedException)
                {
                    return;
                }
                throw;
            }
        }

        public void Unlock()
        {
            // ReleaseMutex must run on the same thread that called Lock.
            mutex.ReleaseMutex();
        }

        public void Dispose()
        {
            mutex.Close();
        }
    }
}
