namespace SCMLib.ServerSessions.TaskState.Version0
{
    public interface IReadOnlyServerTaskState : IReadOnlyBaseTaskState
    {
        string AgentServerName { get; }
        bool StateSyncRequired { get; }
        StatusComponentData ComponentStatuses { get; }
        EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State GetComponentStatus(StatusComponent sc);
    }
}
