/*
 * Serialises access to another ISitSessionProvider: every member, ToString included, makes its
 * call on the target inside an AutoLock taken on the lock passed to the constructor. Getters and
 * value-returning calls go through PerformSyncAndReturn, which hands a lambda to PerformSync, so
 * all locking follows one path.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.Common.Lock;

namespace SCMLib.StateInTime.SessionProvider
{
    public class SitSessionProviderSynchronizationWrapper : ISitSessionProvider
    {
        private readonly ILock _synchronizationLock;
        private readonly ISitSessionProvider _target;

        public SitSessionProviderSynchronizationWrapper(ISitSessionProvider target, ILock synchronizationLock)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (synchronizationLock == null)
            {
                throw new ArgumentNullException("synchronizationLock");
            }

            _target = target;
            _synchronizationLock = synchronizationLock;
        }

        #region Implementation of ISitSessionProvider

        public String Name
        {
            get { return PerformSyncAndReturn(() => _target.Name); }
        }

        public String ContainerId
        {
            get { return PerformSyncAndReturn(() => _target.ContainerId); }
        }

        public DateTime CreationTime
        {
            get { return PerformSyncAndReturn(() => _target.CreationTime); }
            set { PerformSync(() => _target.CreationTime = value); }
        }
        public StateInTimeSessionState State
        {
            get { return PerformSyncAndReturn(() => _target.State); }
            set { PerformSync(() => _target.State = value); }
        }

        public void Delete()
        {
            PerformSync(() => _target.Delete());
        }

        public void DeleteServerSession(IServerSessionProvider serverSessionProvider)
        {
            PerformSync(() => _target.DeleteServerSession(serverSessionProvider));
        }

        #endregion

        private T PerformSyncAndReturn<T>(Func<T> action)
        {
            // This is only a placeholder; the lambda overwrites it inside the locked section, and
            // if action throws, the exception propagates before anything is returned.
            var result = default(T);
            PerformSync(() => result = action());
            return result;
        }

        private void PerformSync(Action action)
        {
            // The using block disposes the AutoLock whether action returns or throws, and that
            // disposal ends the locked section.
            using (new AutoLock(_synchronizationLock))
            {
                action();
            }
        }

        #region Overrides of Object

        public override String ToString()
        {
            return PerformSyncAndReturn(() => _target.ToString());
        }

        #endregion

        public IServerSessionProvider AddServerSession(IServerSessionProvider serverSessionProvider)
        {
            return PerformSyncAndReturn(() => _target.AddServerSession(serverSessionProvider));
        }

        public IEnumerable<IServerSessionProvider> GetServerSessionProviders()
        {
            // Only the call that produces the sequence runs under the lock; the caller enumerates
            // the sequence after the lock has been released.
            return PerformSyncAndReturn(() => _target.GetServerSessionProviders());
        }
    }
}
