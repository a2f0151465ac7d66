/*
 * Acquires a named SingleInstance built from an instance id, and also supplies a comparer that
 * orders events by creation time. Lock keeps retrying until it acquires the instance or the token
 * is cancelled, while TryLock makes a single attempt. Dispose disposes the SingleInstance and
 * clears the reference.
 */
using System;
using System.Threading;
using SCMLib.StateInTime.Library.Common.Threading;
using Ellavan.Vma.Common.Logging;
using VimApi;

namespace Ellavan.Vma.Common
{
    public class ExclusiveAccess : IDisposable
    {
        #region Fields (3)

        private SingleInstance m_instance;
        private CancellationToken m_cancellationToken;
        private bool m_isLocked;

        #endregion Fields

        #region Constructors (2)

        public ExclusiveAccess(string instanceId, CancellationToken cancellationToken, bool doLock = true)
        {
            m_cancellationToken = cancellationToken;

            // Backslashes in the id become dashes behind a fixed prefix, so "HOST\vm" gives
            // "EllavanVMAAccessForHOST-vm".
            this.Instance = new SingleInstance("EllavanVMAAccessFor" + instanceId.Replace('\\', '-'));

            // With doLock false, the caller must call Lock or TryLock before relying on
            // exclusivity.
            if (doLock) Lock();
        }

        /// <summary>
        /// Wraps an existing SingleInstance and does not lock it.
        /// </summary>
        public ExclusiveAccess(SingleInstance instance, CancellationToken cancellationToken)
        {
            this.Instance = instance;
        }

        #endregion Constructors

        #region Properties (1)

        private SingleInstance Instance
        {
            get
            {
                return this.m_instance;
            }
            set
            {
                this.m_instance = value;
            }
        }

        #endregion Properties

        #region Methods (3)

        // Public Methods (3)

        public void Lock()
        {
            TraceHelper.TraceDebug("Trying to lock - " + this.Instance.InstanceId);
            // Each attempt waits up to one second and cancellation is checked before each attempt,
            // so a cancelled token throws OperationCanceledException within about a second instead
            // of the loop waiting forever.
            do
            {
                this.m_cancellationToken.ThrowIfCancellationRequested();
            } while (!this.Instance.TryMakeSingleInstance(TimeSpan.FromSeconds(1)));

            TraceHelper.TraceDebug(string.Format("Locked - {0}", this.Instance.InstanceId));

            this.m_isLocked = true;
        }

        public bool TryLock()
        {
            TraceHelper.TraceDebug("Trying to lock - " + this.Instance.InstanceId);
            // TimeSpan.Zero makes this a single attempt with no wait; the outcome is also recorded
            // in m_isLocked.
            this.m_isLocked = this.Instance.TryMakeSingleInstance(TimeSpan.Zero);
            TraceHelper.TraceDebug(string.Format("Locked {0} - {1}", this.m_isLocked, this.Instance.InstanceId));
        
            return this.m_isLocked;
        }

        public void Dispose()
        {
            // A second Dispose does nothing, because Instance is set to null after the first call.
            if (Instance != null)
            {
                TraceHelper.TraceDebug(string.Format("Unlock Locked {0} - {1}", this.m_isLocked, this.Instance.InstanceId));
                this.Instance.Dispose();
            }

            this.Instance = null;
        }

        #endregion Methods
    }

    internal class EventByKeyAndTimeComparer : System.Collections.Generic.IComparer<Event>
    {
        // Methods (1) 

        public int Compare(Event i , Event j )
        {
            // Orders by createdTime alone, ascending; events with equal times compare as 0.
            return i.createdTime.CompareTo(j.createdTime);
        }
    }
}
