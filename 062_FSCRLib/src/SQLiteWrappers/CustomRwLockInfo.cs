/*
 * Records which step one CustomRwLock acquire performed and on which thread, so that step can
 * later be undone on the same thread.
 */
using System;
using System.Threading;

namespace FSCRLib.SQLiteWrappers
{
    internal class CustomRwLockInfo
    {
        private CustomRwLock owner;
        private LockType lockType;
        private Thread ownerThread;

        public CustomRwLockInfo(CustomRwLock rwLock, LockType type)
        {
            owner = rwLock;
            lockType = type;
            ownerThread = Thread.CurrentThread;
        }

        internal LockType LockType
        {
            get
            {
                return lockType;
            }
        }

        public void ReleaseLock()
        {
            Thread current = Thread.CurrentThread;
            // The release must come from the acquiring thread, because CustomRwLock finds owners
            // through Thread.CurrentThread. Releasing a Reader or Writer grant twice throws inside
            // CustomRwLock.
            if (!current.Equals(ownerThread))
            {
                throw new InvalidOperationException();
            }

            owner.ReleaseLock(lockType);
        }
    }
}
