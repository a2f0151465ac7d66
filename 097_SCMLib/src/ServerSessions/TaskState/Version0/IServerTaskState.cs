using System;

namespace SCMLib.ServerSessions.TaskState.Version0
{
    public interface IServerTaskState : IBaseTaskState
    {
        string AgentServerName { get; set; }
        DateTime SavingAuditData { get; set; }
        DateTime SavingSitData { get; set; }
        DateTime UploadingAuditData { get; set; }
        DateTime LastUploadedAuditData { get; set; }
        DateTime LastReportedDiscoveryFailure { get; set; }
        DateTime LastDiscoverySuccess { get; set; }
        DateTime LastAuditAutoConf { get; set; }
        bool StateSyncRequired { get; set; }
        bool SetComponentStatus(StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State status);
    }
}
