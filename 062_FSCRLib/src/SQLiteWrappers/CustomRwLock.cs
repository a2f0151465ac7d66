/*
 * Implements a reader/writer lock that tracks its holders by thread. Many threads may hold it for
 * reading, or one thread for writing, and a reader may upgrade to writer when it is the only
 * reader. The acquire methods pick a LockType under syncRoot, and WaitForLock then retries
 * TryAcquire, sleeping on Monitor.Wait until a release pulses. Each acquire returns a
 * CustomRwLockInfo that remembers the chosen type, so the same thread can undo exactly that step.
 * A thread that already holds enough access gets LockType.None, which takes and releases nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace FSCRLib.SQLiteWrappers
{
    internal class CustomRwLock
    {
        /// <summary>
        /// Threads holding read access. A thread is listed at most once, because a second acquire
        /// by a holder becomes LockType.None.
        /// </summary>
        private List<Thread> readers = new List<Thread>();

        /// <summary>
        /// Holds at most one thread, because both Writer and upgrade grants require this list to be
        /// empty first.
        /// </summary>
        private List<Thread> writers = new List<Thread>();

        private object syncRoot = new object();

        public CustomRwLock()
        {
        }

        /// <summary>
        /// The loop ends once the time elapsed since start passes timeout, or when a single
        /// Monitor.Wait runs out with no pulse. Either way, TimeoutException is thrown.
        /// </summary>
        private void WaitForLock(LockType lockType, TimeSpan timeout)
        {
            DateTime start = DateTime.UtcNow;
            while (DateTime.UtcNow - start <= timeout)
            {
                lock (syncRoot)
                {
                    if (TryAcquire(lockType))
                    {
                        return;
                    }

                    // Monitor.Wait gives up syncRoot while sleeping, so a releasing thread can
                    // enter and PulseAll. After waking, the loop retakes the lock and calls
                    // TryAcquire again.
                    if (!Monitor.Wait(syncRoot, timeout))
                    {
                        break;
                    }
                }
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// The caller must hold syncRoot, so checking and updating the owner lists happen as one
        /// step. A false result means the caller has to wait.
        /// </summary>
        private bool TryAcquire(LockType lockType)
        {
            Thread current = Thread.CurrentThread;
            switch (lockType)
            {
                default:
                    break;
                case LockType.None:
                    return true;
                case LockType.Reader:
                    if (writers.Count == 0)
                    {
                        readers.Add(current);
                        return true;
                    }

                    break;
                case LockType.Writer:
                    if (readers.Count == 0 && writers.Count == 0)
                    {
                        writers.Add(current);
                        return true;
                    }

                    break;
                case LockType.UpgradeFromReaderToWriter:
                    // An upgrade is only valid for a thread that holds a read lock and not the
                    // write lock. Any other case is a usage error and throws instead of waiting.
                    if (!readers.Contains(current) || writers.Contains(current))
                    {
                        throw new InvalidOperationException();
                    }

                    // Example: readers A and B both hold the lock and A asks to upgrade.
                    // readers.Count is 2, so A waits. Once B releases and pulses, A moves from
                    // readers to writers.
                    if (readers.Count == 1 && writers.Count == 0)
                    {
                        readers.Remove(current);
                        writers.Add(current);
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// A thread already holding read or write access gets LockType.None. Its nested read
        /// therefore does not wait on its own writer entry, and releasing it does nothing.
        /// </summary>
        public CustomRwLockInfo AcquireReaderLock(TimeSpan timeout)
        {
            Thread current = Thread.CurrentThread;
            LockType lockType = LockType.None;
            lock (syncRoot)
            {
                if (readers.Contains(current) || writers.Contains(current))
                {
                    lockType = LockType.None;
                }
                else
                {
                    lockType = LockType.Reader;
                }
            }

            WaitForLock(lockType, timeout);
            return new CustomRwLockInfo(this, lockType);
        }

        /// <summary>
        /// A thread that is already a reader is given an upgrade instead of a plain writer grant.
        /// The upgrade succeeds only once that thread is the sole reader.
        /// </summary>
        public CustomRwLockInfo AcquireWriterLock(TimeSpan timeout)
        {
            Thread current = Thread.CurrentThread;
            LockType lockType = LockType.None;
            lock (syncRoot)
            {
                if (writers.Contains(current))
                {
                    lockType = LockType.None;
                }
                else if (readers.Contains(current))
                {
                    lockType = LockType.UpgradeFromReaderToWriter;
                }
                else
                {
                    lockType = LockType.Writer;
                }
            }

            WaitForLock(lockType, timeout);
            return new CustomRwLockInfo(this, lockType);
        }

        /// <summary>
        /// Undoes the step chosen at acquire time. Releasing an upgrade moves the thread back to
        /// readers, so the thread still holds its original read lock.
        /// </summary>
        public void ReleaseLock(LockType lockType)
        {
            switch (lockType)
            {
                default:
                    return;
                case LockType.None:
                    return;
                case LockType.Reader:
                    ReleaseFrom(readers);
                    return;
                case LockType.Writer:
                    ReleaseFrom(writers);
                    return;
                case LockType.UpgradeFromReaderToWriter:
                    DowngradeWriterToReader();
                    return;
            }
        }

        private void DowngradeWriterToReader()
        {
            lock (syncRoot)
            {
                Thread current = Thread.CurrentThread;
                if (!writers.Contains(current) || readers.Contains(current))
                {
                    throw new InvalidOperationException();
                }

                writers.Remove(current);
                readers.Add(current);
                Monitor.PulseAll(syncRoot);
            }
        }

        /// <summary>
        /// Throws when the calling thread is not in the list, for example on a release from a
        /// different thread. PulseAll wakes all waiters, so both readers and writers recheck.
        /// </summary>
        private void ReleaseFrom(IList<Thread> owners)
        {
            lock (syncRoot)
            {
                if (!owners.Remove(Thread.CurrentThread))
                {
                    throw new InvalidOperationException();
                }

                Monitor.PulseAll(syncRoot);
            }
        }
    }
}
