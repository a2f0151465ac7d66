/*
 * Host-level plan state that adds a UI summary status and a summary status to the base plan state.
 * Both constructors start both values at Completed, so a new host state reports nothing pending
 * until a caller sets otherwise. The debugger display shows the plan ID, both summary values and
 * the number of item entries.
 */
using System;
using System.Diagnostics;
using SCMLib.ConfServer.DataCollection;
using SCMLib.HostImpl;
using SCMLib.ServerSessions;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.NMC.PlanState.Version0
{
    [Serializable]
    [DebuggerDisplay("Plan: {MonitoringPlanId} UIStatusSum: {UiSummaryStatus} StatusSum {SummaryStatus} Items# {ItemStatuses.ItemStatusList.Count}")]
    public class HostPlanState : BasePlanState, IHostPlanState
    {
        private DataCollectionStatus summaryUiStatus;
        private DataCollectionStatus summaryStatus;

        protected HostPlanState()
        {
            // Gives a state built by the parameterless constructor the same starting values as one
            // built with a plan ID.
            UiSummaryStatus = DataCollectionStatus.Completed;
            SummaryStatus = DataCollectionStatus.Completed;
        }

        public HostPlanState(string mpId)
            : base(mpId)
        {
            UiSummaryStatus = DataCollectionStatus.Completed;
            SummaryStatus = DataCollectionStatus.Completed;
        }

        public DataCollectionStatus UiSummaryStatus { get { return summaryUiStatus; } set { summaryUiStatus = value; } }
        public DataCollectionStatus SummaryStatus { get { return summaryStatus; } set { summaryStatus = value; } }
    } // class HostPlanState
}
