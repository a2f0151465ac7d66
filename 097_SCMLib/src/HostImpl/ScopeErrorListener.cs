/*
 * Turns incoming errors into a running data collection status. Add works out the next status from
 * the current one and the error's severity. Only when that yields a different, non-Completed value
 * does it ask the subclass to persist it through UpdateComponentStatus; the stored status changes
 * afterwards, or becomes Failed if persisting throws. The lock makes concurrent Add calls apply
 * one at a time.
 */
using System;
using SCMLib.ConfServer.DataCollection;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    /// This abstract class is base for error listeners
    /// that monitor numbered scopes and call listener when the first
    /// error appears.
    /// This listener targets only error scopes (Error, Warning, Information)
    internal abstract class ScopeErrorListener : IErrorListener, IStatusProvider
    {
        private readonly object _addingErrorLock = new object();
        /// <summary>
        /// Starts as Completed until the first error that changes it.
        /// </summary>
        private DataCollectionStatus _status = DataCollectionStatus.Completed;

        protected readonly StatusComponent component;
        protected readonly bool updateFile;

        public ScopeErrorListener(StatusComponent c, bool f)
        {
            component = c;
            updateFile = f;
        }

        public DataCollectionStatus Status { get { return _status; } protected set { _status = value; } }

        public void Add(Error error)
        {
            lock (this._addingErrorLock)
            {
                var newStatus = SummaryStatusUpdater.GetNewStatus(Status, error.Severity);
                if (newStatus == DataCollectionStatus.Completed || newStatus == Status)
                {
                    // no need to increase information count
                    return;
                }

                try
                {
                    UpdateComponentStatus(component, newStatus, updateFile);
                }
                catch (Exception e)
                {
                    Tracer.TraceInfo(Tracer.Level.Level50, string.Format("Failed to update component '{0}' status:'{1}'", component, e.ToString()));
                    // On failure the status becomes Failed, not newStatus, so later errors are
                    // weighed against Failed.
                    Status = DataCollectionStatus.Failed;
                    return;
                }
                Status = newStatus;
            }
        }

        protected abstract void UpdateComponentStatus(StatusComponent comp, DataCollectionStatus newStatus, bool updateFile);
    }
}
