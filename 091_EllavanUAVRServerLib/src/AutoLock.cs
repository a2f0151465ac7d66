/*
 * Scope guards that take a lock in their constructor and release it in Dispose, so a using block
 * pairs each acquire with one release. AutoLock drives an ILockPolicy, while AutoReadLock and
 * AutoWriteLock drive the read or write side of an IReadWriteLock.
 */
using System;

namespace Ellavan.UAVR.ServerLib
{
    public sealed class AutoLock : IDisposable
    {
        public AutoLock(ILockPolicy source)
        {
            if (null == source)
                throw new ArgumentNullException("source");
            source.Lock();
            // The owner is stored only after the lock is taken, so if acquiring throws, no guard
            // exists to release it.
            _owner = source;
        }
        public void Dispose()
        {
            if (null != _owner)
            {
                _owner.Unlock();
                // Clearing the owner makes a second Dispose do nothing, so each guard releases its
                // lock at most once.
                _owner = null;
            }
        }
        private ILockPolicy _owner;
    }

    public sealed class AutoReadLock : IDisposable
    {
        public AutoReadLock(IReadWriteLock source)
        {
            if (null == source)
                throw new ArgumentNullException("source");
            source.EnterReadLock();
            _owner = source;
        }
        public void Dispose()
        {
            if (null != _owner)
            {
                _owner.ExitReadLock();
                _owner = null;
            }
        }
        private IReadWriteLock _owner;
    }

    public sealed class AutoWriteLock : IDisposable
    {
        public AutoWriteLock(IReadWriteLock source)
        {
            if (null == source)
                throw new ArgumentNullException("source");
            source.EnterWriteLock();
            _owner = source;
        }
        public void Dispose()
        {
            if (null != _owner)
            {
                _owner.ExitWriteLock();
                _owner = null;
            }
        }
        private IReadWriteLock _owner;
    }
}
