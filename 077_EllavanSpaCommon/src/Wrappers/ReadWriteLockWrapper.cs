/*
 * Adapts ReaderWriterLockSlim to both IReadWriteLock and ILockPolicy. The read and write methods
 * forward directly, and Lock and Unlock map to the write lock, so code that uses it as an
 * ILockPolicy gets exclusive access. The recursion policy given to the constructor decides whether
 * a thread may re-enter a lock it already holds.
 */
#region Usings

using System;
using System.Threading;

#endregion

namespace Ellavan.Spa.Common.Wrappers
{
    public sealed class ReadWriteLockWrapper : IReadWriteLock, ILockPolicy, IDisposable
    {
        #region Fields

        private readonly ReaderWriterLockSlim readWriteLock;

        #endregion

        #region Constructors

        public ReadWriteLockWrapper(LockRecursionPolicy recursionPolicy)
        {
            readWriteLock = new ReaderWriterLockSlim(recursionPolicy);
        }

        #endregion

        #region Interface

        public void EnterReadLock()
        {
            readWriteLock.EnterReadLock();
        }


        public void EnterWriteLock()
        {
            readWriteLock.EnterWriteLock();
        }


        public void ExitReadLock()
        {
            readWriteLock.ExitReadLock();
        }


        public void ExitWriteLock()
        {
            readWriteLock.ExitWriteLock();
        }


        public void Dispose()
        {
            readWriteLock.Dispose();
        }


        public void Lock()
        {
            EnterWriteLock();
        }


        public void Unlock()
        {
            ExitWriteLock();
        }

        #endregion
    }
}
