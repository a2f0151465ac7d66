using Ellavan.WSA.Common;
using SCMLib.Agent;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.ConfServer.DataCollection;
using SCMLib.Impersonation;
using SCMLib.NMC.PlanState.Version0;
using SCMLib.Properties;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.TaskInfo.Version3;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace SCMLib.HostImpl
{
    internal interface IPlanInfo
    {
        SCMLib.TaskInfo.Version3.CTaskInfo TaskInfo { get; set; }
        SCMLib.ServerSessions.Listeners.IErrorListener SummaryErrorListener { get; set; }
        EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State SummaryStatus { get; set; }
        EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State UiSummaryStatus { get; set; }
        bool TryFindCredentiaByServer(string serverName, out System.Net.NetworkCredential credential);
        SCMLib.NMC.PlanState.Version0.IHostPlanState PlanState { get; }
        string PlanId { get; }
        int ServerCount { get; }
        ICollection<SCMLib.HostImpl.Queue.PlanServer> ServerCollection { get; }
        SCMLib.Omits.IOmitListProvider OmitListProvider { get; set; }
        SCMLib.ServerSessions.Listeners.IErrorListener ErrorListener { get; set; }
        bool TryFindItemDisplayInfoByServer(string serverId, out ItemDisplayInfo itemDisplayInfo);
        SCMLib.ServerSessions.Listeners.IErrorListener CreateFilteredErrorListener(SCMLib.ServerSessions.Listeners.IErrorListener errorServerWrapper);
    }
}
