/*
 * Reads and writes the collection task status through a storage accessor, holding the injected
 * lock policy during each public operation. GetInitialState repairs a state left over from a run
 * that never finished before returning it. GetState and SetState read and replace the stored
 * status.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Spa.Common.Core.Health;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{

    public class SitInstanceManagerStatusProvider : ISitInstanceManagerStatusProvider
    {

        private ILockPolicy _locker;
        private IStorageAccessor<SitInstanceManagerStatus> _statusFileAccessor;
        private ILog _logger = LogManager.GetCurrentClassLogger();

        public SitInstanceManagerStatusProvider(IStorageAccessor<SitInstanceManagerStatus> statusFileAccessor, ILockPolicy locker)
        {
            _statusFileAccessor = statusFileAccessor;
            _locker = locker;
        }

        /// <summary>
        /// Works under one lock. A stored Collecting or Processing is rewritten as Failed, and
        /// Cancelling as Interrupted, with a fresh timestamp; e.g. a stored Processing is stored as
        /// Failed and the reread status is returned. Any other state is returned unchanged without
        /// a write.
        /// </summary>
        public SitInstanceManagerStatus GetInitialState()
        {
            _logger.Info("Getting initial state...");
            using (var autoLock = new AutoLock(_locker))
            {
                SitInstanceManagerStatus state = Get();
                InstanceTaskStates providedState = GetNormalizedState(state);
                if (providedState == state.State)
                    return state;

                Store(providedState);
                return Get();
            }
        }

        public SitInstanceManagerStatus GetState()
        {
            using (var autoLock = new AutoLock(_locker))
            {
                SitInstanceManagerStatus state = Get();
                return state;
            }
        }

        private InstanceTaskStates GetNormalizedState(SitInstanceManagerStatus oldState)
        {
            switch (oldState.State)
            {
                case InstanceTaskStates.Collecting:
                    return InstanceTaskStates.Failed;
                case InstanceTaskStates.Processing:
                    return InstanceTaskStates.Failed;
                case InstanceTaskStates.Cancelling:
                    return InstanceTaskStates.Interrupted;
                default:
                    return oldState.State;
            }

        }

        /// <summary>
        /// An empty store yields a new Undefined status rather than null, so callers can read State
        /// without a null check.
        /// </summary>
        private SitInstanceManagerStatus Get()
        {
            SitInstanceManagerStatus state = _statusFileAccessor.Get();
            if (state == null)
            {
                state = new SitInstanceManagerStatus();
            }
            _logger.Info("Current state:" + Environment.NewLine + state.ToString());
            return state;
        }

        public void SetState(InstanceTaskStates state)
        {
            using (var autoLock = new AutoLock(_locker))
            {
                Store(state);
            }
        }

        /// <summary>
        /// Each store replaces the whole status and stamps it with the current UTC time.
        /// </summary>
        private void Store(InstanceTaskStates state)
        {
            DateTime currentTime = DateTime.UtcNow;
            SitInstanceManagerStatus newState = new SitInstanceManagerStatus(state, currentTime);
            _statusFileAccessor.Set(newState);

            _logger.Info("Updated state:" + Environment.NewLine + newState);
        }
    }
}
