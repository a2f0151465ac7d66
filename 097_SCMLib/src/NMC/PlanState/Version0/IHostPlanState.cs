using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;
using SCMLib.ConfServer.DataCollection;
using SCMLib.HostImpl;
using SCMLib.ServerSessions;
using System;
using System.Diagnostics;

namespace SCMLib.NMC.PlanState.Version0
{
    public interface IHostPlanState : SCMLib.ServerSessions.IBasePlanState
    {
        DataCollectionStatus SummaryStatus { get; set; }
        DataCollectionStatus UiSummaryStatus { get; set; }
    }
}
