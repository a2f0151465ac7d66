using SCMLib.Agent.PlanState.Version0;
using SCMLib.NMC.PlanState.Version0;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SCMLib.ConfServer.DataCollection
{
    public interface IAgentPlanState : SCMLib.ServerSessions.IBasePlanState
    {
        void ShiftLastCompletedForcedLaunch();
        DateTime ForcedLaunchCallerTime { get; set; }
        DateTime LastConfigUpdate { get; set; }
        DateTime ForcedLaunch { get; set; }
        DateTime LastConfigUpdateAttempt { get; set; }
    }
}
