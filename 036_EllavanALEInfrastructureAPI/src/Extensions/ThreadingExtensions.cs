/*
 * Wraps read, write and upgradeable-read entry on a ReaderWriterLockSlim so the lock is taken at
 * once and released by disposing the returned object, which suits using blocks.
 */
using System;
using System.Threading;

namespace Ellavan.ALE.Infrastructure.API.Extensions
{
    public static class ThreadingExtensions
    {
        public static IDisposable EnterRead(this ReaderWriterLockSlim lockSlim)
        {
            lockSlim.EnterReadLock();
            return new LockReleaser(lockSlim.ExitReadLock);
        }

        public static IDisposable EnterWrite(this ReaderWriterLockSlim lockSlim)
        {
            lockSlim.EnterWriteLock();
            return new LockReleaser(lockSlim.ExitWriteLock);
        }

        public static IDisposable EnterUpgrade(this ReaderWriterLockSlim lockSlim)
        {
            lockSlim.EnterUpgradeableReadLock();
            return new LockReleaser(lockSlim.ExitUpgradeableReadLock);
        }

        private sealed class LockReleaser : IDisposable
        {
            private readonly Action _releaseAction;

            public LockReleaser(Action releaseAction)
            {
                _releaseAction = releaseAction;
            }

            /// <summary>
            /// Runs the matching exit every time it is called, so disposing twice exits a lock no
            /// longer held and ReaderWriterLockSlim throws.
            /// </summary>
            public void Dispose() => _releaseAction();
        }
    }
}
