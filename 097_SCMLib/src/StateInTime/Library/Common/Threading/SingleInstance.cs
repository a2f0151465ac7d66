/*
 * Guards against more than one holder of an instance id across processes, using a named mutex in
 * the Global namespace. The mutex is created lazily on first access to WaitHandle.
 * TryMakeSingleInstance waits up to a timeout and records whether ownership was obtained, and
 * Dispose uses that record to release the mutex before closing it. The expected order is:
 * construct, acquire, then dispose.
 */
using System;
using System.Threading;

namespace SCMLib.StateInTime.Library.Common.Threading
{
    public class SingleInstance : IDisposable
    {
        #region privat fields

        private Mutex mutex;
        private bool ownsMutex;
        private bool disposed;
        private string instanceId;

        #endregion

        #region public .ctor

        public SingleInstance(string instanceId)
        {
            SetInstanceId(instanceId);
        }

        #endregion

        #region public properties

        public string InstanceId
        {
            get
            {
                return this.instanceId;
            }
        }

        #endregion

        #region private SetInstanceId(), public WaitHandle

        private void SetInstanceId(string instanceId)
        {
            this.instanceId = instanceId;
        }

        /// <summary>
        /// For instanceId "svc" the mutex name is "Global\svc-mutex". It is created once, and later
        /// reads reuse it.
        /// </summary>
        public WaitHandle WaitHandle
        {
            get
            {
                ThrowIfDisposed();
                return this.mutex ?? (this.mutex = SynchronizationHelper.CreateAllowEveryoneMutex(String.Format("Global\\{0}-mutex", this.InstanceId)));
            }
        }

        #endregion

        #region public TryMakeSingleInstance()

        public bool TryMakeSingleInstance(int millisecondsTimeout)
        {
            return TryMakeSingleInstance(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        /// <summary>
        /// Each call overwrites ownsMutex, so a failed call leaves the object marked as not owning
        /// the mutex.
        /// </summary>
        public bool TryMakeSingleInstance(TimeSpan timeout)
        {
            ThrowIfDisposed();
            this.ownsMutex = SynchronizationHelper.WaitOneAbandonSafe(this.WaitHandle, timeout);
            return this.ownsMutex;
        }

        public void MakeSingleInstance(int millisecondsTimeout)
        {
            this.MakeSingleInstance(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        /// <summary>
        /// Throws InvalidOperationException instead of returning false when the timeout expires.
        /// </summary>
        public void MakeSingleInstance(TimeSpan timeout)
        {
            if (this.TryMakeSingleInstance(timeout) == false)
            {
                throw new InvalidOperationException("Couldn't obtain single instance ownership.");
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases only when owned. Mutex.ReleaseMutex must run on the thread that acquired the
        /// mutex. Repeated calls do nothing, and if the mutex was never created the call only marks
        /// the object as disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.mutex != null && !this.disposed)
            {
                if (this.ownsMutex)
                {
                    this.mutex.ReleaseMutex();
                    this.ownsMutex = false;
                }
                this.mutex.Close();
                this.mutex = null;
            }
            this.disposed = true;
        }

        #endregion

        /// <summary>
        /// After Dispose, reading WaitHandle or trying to acquire the mutex throws
        /// ObjectDisposedException.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }


    }
}
