/*
 * Routes health messages from the state-in-time library into the host's logs and plan state.
 * Common messages go to one event-log listener built in the constructor. Container messages go to
 * the listener of the matching plan, or to a fresh event-log listener when no plan is known for
 * that container. Scoped messages also raise the component's data-collection status and persist it
 * through PlanInfoKeeper, and ResetStatus puts it back to Completed. Every method that reads the
 * plan table first waits, once, until the server monitor reports it is populated.
 */
using SCMLib.LogManagement;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using EventId = SCMLib.LogManagement.EventId;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Implementation of <see cref="SCMLib.StateInTime.Library.EllavanLogging.IHealthLogger"/> for mp host
    /// </summary>
    class HealthLogger : SCMLib.StateInTime.Library.EllavanLogging.IHealthLogger, SCMLib.StateInTime.Library.EllavanLogging.ISmartHealthLogger
    {
        /// <summary>
        /// Shared by all common messages. It has an empty name and an ItemNameProvider without a
        /// plan, so item names are never resolved for these entries.
        /// </summary>
        readonly IErrorListener globalErrorListener;
        readonly ServerMonitor serverMonitor;
        readonly PlanInfoKeeper planInfoKeeper;
        readonly EventLogWrapper eventLogWrapper;
        /// <summary>
        /// locker guards isLoaded so that only one thread waits on the server monitor; once set,
        /// isLoaded stays true.
        /// </summary>
        readonly object locker = new object();
        bool isLoaded;

        public HealthLogger(ServerMonitor serverMonitor, PlanInfoKeeper planInfoKeeper, EventLogWrapper eventLogWrapper)
        {
            this.serverMonitor = serverMonitor;
            this.planInfoKeeper = planInfoKeeper;
            this.eventLogWrapper = eventLogWrapper;
            this.globalErrorListener = new EventLogListener(eventLogWrapper, string.Empty, new ItemNameProvider(null));
        }

        /// <summary>
        /// Blocks until serverMonitor.Populated is signalled. The first caller waits while holding
        /// the lock, so concurrent callers queue behind it. After that, isLoaded is true and calls
        /// return at once without touching the wait handle.
        /// </summary>
        void WaitUntilServerScopeIsLoaded()
        {
            lock (locker)
            {
                if (isLoaded) return;
                serverMonitor.Populated.WaitOne();
                isLoaded = true;
            }
        }

        #region IHealthLogger Members

        /// <summary>
        /// Common messages skip the load wait because they use only the global listener, not the
        /// plan table.
        /// </summary>
        public void LogCommonError(string message)
        {
            LogCommonMessage(message, SeverityLevel.Error);
        }
        public void LogCommonWarning(string message)
        {
            LogCommonMessage(message, SeverityLevel.Warning);
        }

        public void LogContainerWarning(string message, string containerId)
        {
            WaitUntilServerScopeIsLoaded();
            LogContainerMessage(message, containerId, SeverityLevel.Warning);
        }
        public void LogContainerError(string message, string containerId)
        {
            WaitUntilServerScopeIsLoaded();
            LogContainerMessage(message, containerId, SeverityLevel.Error);
        }
        #endregion

        private void LogContainerMessage(string message, string containerId, SeverityLevel sl)
        {
            GetListenerForContainer(containerId).Add(CreateError(sl, message));
        }

        private void LogCommonMessage(string message, SeverityLevel sl)
        {
            this.globalErrorListener.Add(this.CreateMoError(sl, message));
        }

        /// <summary>
        /// Maps severity to a no-target event ID: Warning gives WarningNoTarget, Error gives
        /// ErrorNoTarget, and any other level keeps the WarningNoTarget default.
        /// </summary>
        private Error CreateError(SeverityLevel level, string msg)
        {
            EventId id = EventId.WarningNoTarget;
            switch (level)
            {
                case SeverityLevel.Warning:
                    id = EventId.WarningNoTarget;
                    break;
                case SeverityLevel.Error:
                    id = EventId.ErrorNoTarget;
                    break;
            }

            return new HealthLogError((int)id, level, string.Empty, msg);
        }

        /// <summary>
        /// Same mapping for common messages, but with the data-loss IDs: Error gives
        /// ErrorDataLossWoMp, and every other level gives WarningNoDataLossWoMp.
        /// </summary>
        private Error CreateMoError(SeverityLevel level, string msg)
        {
            EventId id = EventId.WarningNoDataLossWoMp;
            switch (level)
            {
                case SeverityLevel.Warning:
                    id = EventId.WarningNoDataLossWoMp;
                    break;
                case SeverityLevel.Error:
                    id = EventId.ErrorDataLossWoMp;
                    break;
            }

            return new HealthLogError((int)id, level, string.Empty, msg);
        }


        /// <summary>
        /// A listener built here for an unknown container is new on every call and carries the
        /// container ID as its name. A known container gets its plan's filtered listener wrapped in
        /// ErrorsWoTargetListener.
        /// </summary>
        private IErrorListener GetListenerForContainer(string containerId)
        {
            PlanInfo info;
            if (!this.planInfoKeeper.Plans.TryGetValue(containerId, out info))
                return new EventLogListener(this.eventLogWrapper, containerId, new ItemNameProvider(null));
            return new ErrorsWoTargetListener(info.FilteredErrorListener);
        }

        #region IHealthLogger Members

        public void LogError(string message, SCMLib.StateInTime.Library.EllavanLogging.IScopeInfo scopeInfo)
        {
            WaitUntilServerScopeIsLoaded();
            LogActivityMessage(message, SeverityLevel.Error, scopeInfo);
        }

        public void LogWarning(string message, SCMLib.StateInTime.Library.EllavanLogging.IScopeInfo scopeInfo)
        {
            WaitUntilServerScopeIsLoaded();
            LogActivityMessage(message, SeverityLevel.Warning, scopeInfo);
        }

        /// <summary>
        /// Falls back to the common log when the scope is not a container scope, or when its
        /// container has no plan.
        /// </summary>
        private void LogActivityMessage(string message, SeverityLevel level, SCMLib.StateInTime.Library.EllavanLogging.IScopeInfo scopeInfo)
        {
            SCMLib.StateInTime.Library.EllavanLogging.IContainerScopeInfo containerScopeInfo = scopeInfo as SCMLib.StateInTime.Library.EllavanLogging.IContainerScopeInfo;
            if (containerScopeInfo == null)
            {
                this.LogCommonMessage(message, level);
                return;
            }

            PlanInfo pInfo;
            if (!this.planInfoKeeper.Plans.TryGetValue(containerScopeInfo.ContainerId, out pInfo))
            {
                this.LogCommonMessage(message, level);
                return;
            }

            // The new status is derived from the current one and the severity. Nothing is stored
            // or logged when the result is Completed or equal to the current status, so a message
            // only reaches the plan's listeners when it changes that component's status.
            DataCollectionStatus originalStatus = pInfo.PlanState.GetComponentStatus(containerScopeInfo.Component);
            DataCollectionStatus newStatus = SummaryStatusUpdater.GetNewStatus(originalStatus, level);
            if (newStatus == DataCollectionStatus.Completed || newStatus == originalStatus)
                return;

            // The status is persisted under the container's MP directory before the same error
            // object is added to both the plan's error listener and its summary listener.
            this.planInfoKeeper.UpdateComponentStatus(this.serverMonitor.GetMpDir(containerScopeInfo.ContainerId), (IPlanInfo)pInfo, containerScopeInfo.Component, newStatus);
            Error error = CreateError(level, message);
            pInfo.FilteredErrorListener.Add(error);
            pInfo.FilteredSummaryErrorListener.Add(error);
        }

        /// <summary>
        /// Sets the component's status back to Completed. Non-container scopes and containers
        /// without a plan are ignored silently.
        /// </summary>
        public void ResetStatus(SCMLib.StateInTime.Library.EllavanLogging.IScopeInfo scopeInfo)
        {
            this.WaitUntilServerScopeIsLoaded();

            SCMLib.StateInTime.Library.EllavanLogging.IContainerScopeInfo containerScopeInfo = scopeInfo as SCMLib.StateInTime.Library.EllavanLogging.IContainerScopeInfo;
            if (containerScopeInfo == null)
                return;

            PlanInfo pInfo;
            if (!this.planInfoKeeper.Plans.TryGetValue(containerScopeInfo.ContainerId, out pInfo))
                return;

            this.planInfoKeeper.UpdateComponentStatus(this.serverMonitor.GetMpDir(containerScopeInfo.ContainerId), (IPlanInfo)pInfo, containerScopeInfo.Component, DataCollectionStatus.Completed);
        }

        #endregion
    }
}
