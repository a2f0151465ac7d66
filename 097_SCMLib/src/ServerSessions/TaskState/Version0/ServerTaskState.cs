using System;

namespace SCMLib.ServerSessions.TaskState.Version0
{
    /// <summary>
    /// The kept state of one server of a plan: when its audit and state-in-time data were last saved
    /// (and the audit save under way), the agent that collects it, the status of each component.
    /// </summary>
    [Serializable]
    public class ServerTaskState : IServerTaskState, IReadOnlyServerTaskState
    {
        private StatusComponentData componentStatuses = new StatusComponentData();

        public ServerTaskState()
        {
        }

        public ServerTaskState(string mpId, string serverName)
        {
            MonitoringPlanId = mpId;
            ServerName = serverName;
        }

        public string MonitoringPlanId { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// The server whose agent collects this one; null when none does.
        /// </summary>
        public string AgentServerName { get; set; }

        public DateTime LastSavedAuditData { get; set; }

        public DateTime LastSavedSitData { get; set; }

        /// <summary>
        /// The time of the audit data being saved now.
        /// </summary>
        public DateTime SavingAuditData { get; set; }

        /// <summary>
        /// The time of the SIT data being saved now.
        /// </summary>
        public DateTime SavingSitData { get; set; }

        /// <summary>
        /// The time of the audit data being uploaded now, and of the last upload that finished.
        /// </summary>
        public DateTime UploadingAuditData { get; set; }

        public DateTime LastUploadedAuditData { get; set; }

        public DateTime LastReportedDiscoveryFailure { get; set; }

        public DateTime LastDiscoverySuccess { get; set; }

        public DateTime LastAuditAutoConf { get; set; }

        /// <summary>
        /// Set when the state is to be synchronized with the agent's.
        /// </summary>
        public bool StateSyncRequired { get; set; }

        public StatusComponentData ComponentStatuses
        {
            get { return componentStatuses; }
            set { componentStatuses = value; }
        }

        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State GetComponentStatus(StatusComponent sc)
        {
            return componentStatuses.GetComponentStatus(sc);
        }

        public bool SetComponentStatus(StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State status)
        {
            return componentStatuses.SetComponentStatus(sc, status);
        }

        public object Clone()
        {
            var copy = (ServerTaskState)MemberwiseClone();
            copy.componentStatuses = (StatusComponentData)componentStatuses.Clone();
            return copy;
        }
    }
}
