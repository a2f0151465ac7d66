using System;

namespace SCMLib.ServerSessions.TaskState.Version0
{
    public interface IServerTaskState : IBaseTaskState
    {
        string AgentServerName { get; set; }
        DateTime SavingAuditData { get; set; }
        bool StateSyncRequired { get; set; }
        bool SetComponentStatus(StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State status);
    }
}
