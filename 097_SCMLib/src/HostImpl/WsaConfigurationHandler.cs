/*
 * Applies the /WsaConfig settings node to a plan's task info. It reads a WsaConfig from the node,
 * or the default WsaConfig when the node is null, then copies each setting onto CTaskInfo, many of
 * them from the AgentFineTuning section. The CPU limit engine cast runs inside a try, so a failure
 * is traced and the remaining settings are still applied. The four storage settings are replaced
 * only when their section is present; otherwise taskInfo keeps its earlier value. The snapshot
 * period is also written here, as well as by WsaSitReportingHandler.
 */
using System;
using SCMLib.ConfServer;
using SCMLib.ConfigurationManagement;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.HostImpl
{
    public partial class WsaConfigurationHandler : ICustomSettingHandler
    {
        #region ICustomSettingHandler Members

        /// <summary>
        /// Exposes the constant path below through ICustomSettingHandler.
        /// </summary>
        public string Path => MONITORING_PLAN_AGENT_CONFIGURED_TYPE_PATH;

        private const string MONITORING_PLAN_AGENT_CONFIGURED_TYPE_PATH = @"/WsaConfig";

        public void OnNodeChange(Ellavan.AuditCore.IACNode node, CTaskInfo taskInfo)
        {
            // A null node falls back to default settings, so every assignment below still gets a
            // value.
            var nodeSettings = node == null
                ? CollectorConfigLoader.ReadDefaultType<WsaConfig>()
                : CollectorConfigLoader.ReadType<WsaConfig>(node);

            taskInfo.DataCollectionPeriodSeconds = nodeSettings.DataCollectionPeriodSeconds;

            taskInfo.MaxAgentInactivityMinutes = nodeSettings.MaxAgentInactivityMinutes;

            taskInfo.MaxTargetServerInactivityMinutes = nodeSettings.MaxTargetServerInactivityMinutes;

            taskInfo.ForcedDataCollectionAgentTimeLimitMinutes = nodeSettings.ForcedDataCollectionAgentTimeLimitMinutes;

            taskInfo.AuditAutoConfPeriodMinutes = nodeSettings.AuditAutoConfPeriodMinutes;

            // These agent tuning values come from the AgentFineTuning subsection, not from the top
            // level of the config.
            taskInfo.AgentServerDiscoverySlotCount = nodeSettings.AgentFineTuning.ServerDiscoverySlotCount;
            taskInfo.AgentServerProcessingSlotCount = nodeSettings.AgentFineTuning.ServerProcessingSlotCount;
            taskInfo.MaxLogonTokenLifeTimeSeconds = nodeSettings.MaxLogonTokenLifeTimeSeconds;
            taskInfo.AgentMpRepopulationIntervalSeconds = nodeSettings.AgentFineTuning.MpRepopulationIntervalSeconds;
            taskInfo.AgentConfigPullPeriodSeconds = nodeSettings.AgentFineTuning.ConfigPullPeriodSeconds;
            taskInfo.AgentConfigPullRandomOffsetSeconds = nodeSettings.AgentFineTuning.ConfigPullRandomOffsetSeconds;
            taskInfo.AgentNoTragetConfigPullPeriodSeconds =
                nodeSettings.AgentFineTuning.NoTargetsConfigPullPeriodSeconds;

            taskInfo.AgentInactiveAgentConfigPullPeriodSeconds =
                nodeSettings.AgentFineTuning.InactiveAgentConfigPullPeriodSeconds;

            taskInfo.AgentMaxConfigAgeSeconds = nodeSettings.AgentFineTuning.MaxConfigAgeSeconds;

            taskInfo.AgentTraceLevel = nodeSettings.AgentFineTuning.AgentTraceLevel;

            taskInfo.AgentWachdogPolicy = nodeSettings.AgentFineTuning.AgentWatchdogPolicy;

            taskInfo.AgentCpuRate = nodeSettings.AgentCpuRate;

            // Only this cast and assignment are guarded. On an exception, the trace records the
            // plan's ManagedObjectGuid, the raw configured value and the exception.
            // AgentCpuRateLimitEngine keeps its previous value, and execution continues with the
            // next assignment.
            try
            {
                taskInfo.AgentCpuRateLimitEngine =
                    (Throttling.CpuLimitEngine) nodeSettings.AgentCpuRateLimitEngine;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("AgentCpuRateLimitEngine cannot be set for monitoring plan {0}: unsupported system build number {1}, exception: {2}",
                    taskInfo.ManagedObjectGuid, nodeSettings.AgentCpuRateLimitEngine, e);
            }
            
            taskInfo.EtsLogRotationMaxBytes = nodeSettings.EtsLogRotationMaxBytes;
            taskInfo.EtsLogRemoveRetentionMinutes = nodeSettings.EtsLogRemoveRetentionMinutes;
            taskInfo.CollectEventLogsFineTuning = nodeSettings.CollectEventLogsFineTuning;
            taskInfo.LogCollectingTimeoutMinutes = nodeSettings.LogCollectingTimeoutMinutes;
            taskInfo.RemoveOldSnapshotAndEventLogs = nodeSettings.RemoveOldSnapshotAndEventLogs;

            taskInfo.NaAgentEndpointName = nodeSettings.AgentFineTuning.NaHostName;

            // Written to the nested Configuration object, not to a top-level task info property.
            taskInfo.Configuration.SitAudit = nodeSettings.AuditedSitPlaces.ConfAuditType;

            // WsaSitReportingHandler also writes this property, from the StateInTimeReporting
            // node.
            taskInfo.SitSnapshotCollectionPeriodMinutes = nodeSettings.StateInTimeReporting.SnapshotCollectionPeriodMinutes;

            // Each present section is copied into a new TwinStorageSettings, so taskInfo does not
            // share the settings object read from the node.
            if (nodeSettings.ActivityQueueStorage != null)
            {
                taskInfo.ActivityQueueStorage = new TwinStorageSettings
                {
                    WriterStorageBlockAr = nodeSettings.ActivityQueueStorage.WriterStorageBlockAr,
                    ReaderStorageBlockAr = nodeSettings.ActivityQueueStorage.ReaderStorageBlockAr,
                };
            }
            if (nodeSettings.ActivitySummaryStorage != null)
            {
                taskInfo.ActivitySummaryStorage = new TwinStorageSettings
                {
                    WriterStorageBlockAr = nodeSettings.ActivitySummaryStorage.WriterStorageBlockAr,
                    ReaderStorageBlockAr = nodeSettings.ActivitySummaryStorage.ReaderStorageBlockAr,
                };
            }
            // The agent-side storages come from AgentFineTuning and go into separate Agent*
            // properties, apart from the host-side ones above.
            if (nodeSettings.AgentFineTuning.ActivityQueueStorage != null)
            {
                taskInfo.AgentActivityQueueStorage = new TwinStorageSettings
                {
                    WriterStorageBlockAr = nodeSettings.AgentFineTuning.ActivityQueueStorage.WriterStorageBlockAr,
                    ReaderStorageBlockAr = nodeSettings.AgentFineTuning.ActivityQueueStorage.ReaderStorageBlockAr,
                };
            }
            if (nodeSettings.AgentFineTuning.HealthLogStorage != null)
            {
                taskInfo.AgentHealthLogStorage = new TwinStorageSettings
                {
                    WriterStorageBlockAr = nodeSettings.AgentFineTuning.HealthLogStorage.WriterStorageBlockAr,
                    ReaderStorageBlockAr = nodeSettings.AgentFineTuning.HealthLogStorage.ReaderStorageBlockAr,
                };
            }
        }

        #endregion
    }
}
