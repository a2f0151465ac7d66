/*
 * Folds the severity of each reported error into a plan's two summary statuses, the UI one and the
 * stored one, and saves the plan only when either status actually changes. Folding follows
 * worst-wins: Failed beats PartialCompleted, which beats Completed. Add holds a private lock, so
 * the read, compare, write and save on the plan info happen as one step for concurrent callers.
 * The static helpers are internal, so other code can combine statuses directly.
 */
using System;
using SCMLib.ConfServer.DataCollection;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
    class SummaryStatusUpdater : IErrorListener
    {
        protected IPlanInfo ipi { get; set; }


        /// <summary>
        /// Called with planDir and the plan id after a status change; its bool result is ignored.
        /// </summary>
        protected Func<string, string, bool> SavePlanState { get; set; }

        protected string planDir { get; set; }

        /// <summary>
        /// Guards the read-compare-write of both statuses in Add.
        /// </summary>
        private object _lockObj = new object();

        public SummaryStatusUpdater(string planDir, Func<string, string, bool> savePlanState, IPlanInfo ipi)
        {
            this.ipi = ipi;
            this.SavePlanState = savePlanState;
            this.planDir = planDir;
        }

        public void Add(SCMLib.ServerSessions.Error error)
        {
            lock (_lockObj)
            {
                // Both new statuses are computed from the current values before either one is
                // written back.
                var newuiSummaryStatus = GetNewSummaryStatus(ipi.UiSummaryStatus, error);
                var newSummaryStatus = GetNewSummaryStatus(ipi.SummaryStatus, error);
                bool needToSave = false;

                if (ipi.UiSummaryStatus != newuiSummaryStatus)
                {
                    ipi.UiSummaryStatus = newuiSummaryStatus;
                    needToSave = true;
                }
                if (ipi.SummaryStatus != newSummaryStatus)
                {
                    ipi.SummaryStatus = newSummaryStatus;
                    needToSave = true;
                }

                // Saves once, even when both statuses changed.
                if (needToSave)
                    SavePlanState(planDir, ipi.PlanId);
            }
        }

        /// <summary>
        /// Scans the statuses and stops at the first Failed. Otherwise PartialCompleted wins over
        /// Completed, and any other value leaves the result unchanged. An empty list gives
        /// Completed. Example: (Completed, PartialCompleted) gives PartialCompleted, and
        /// (PartialCompleted, Failed, Completed) gives Failed.
        /// </summary>
        internal static DataCollectionStatus SumUpStatus(params DataCollectionStatus[] statuses)
        {
            DataCollectionStatus retval = DataCollectionStatus.Completed;
            foreach (var status in statuses)
            {
                if (status == DataCollectionStatus.Failed)
                {
                    retval = DataCollectionStatus.Failed;
                    break;
                }
                else if (status == DataCollectionStatus.PartialCompleted)
                {
                    retval = DataCollectionStatus.PartialCompleted;
                }
            }
            return retval;
        }


        internal static DataCollectionStatus GetNewStatus(DataCollectionStatus currentSummaryStatus, SeverityLevel newSeverityLevel)
        {
            // Warning maps to PartialCompleted, Error to Failed, and any other severity to
            // Completed. Completed never lowers the current status when combined.
            var nwCDST = newSeverityLevel == SeverityLevel.Warning
                             ? DataCollectionStatus.PartialCompleted
                             : (newSeverityLevel == SeverityLevel.Error
                                    ? DataCollectionStatus.Failed
                                    : DataCollectionStatus.Completed);
            return GetNewStatus(currentSummaryStatus, nwCDST);
        }

        internal static DataCollectionStatus GetNewStatus(DataCollectionStatus currentSummaryStatus, DataCollectionStatus newStatus)
        {
            return SumUpStatus(currentSummaryStatus, newStatus);
        }

        private static DataCollectionStatus GetNewSummaryStatus(DataCollectionStatus currentSummaryStatus, Error error)
        {
            return GetNewStatus(currentSummaryStatus, error.Severity);
        }
    }
}
