using System;
using System.Collections.Generic;
using System.Net;
using Ellavan.WSA.Common;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;

namespace SCMLib.TaskInfo.Version3
{
    /// <summary>
    /// The settings of one monitoring plan (managed object) as the configuration server holds them:
    /// its identity, scope, what it collects, where its data goes, and the fine tuning of its agents.
    /// </summary>
    [Serializable]
    public class CTaskInfo
    {
        public string ManagedObjectGuid { get; set; }
        public string ManagedObjectUiName { get; set; }
        public string ManagedObjectDirName { get; set; }
        public string OldMoName { get; set; }

        public bool CollectorEnabled { get; set; } = true;
        public bool AgentEnabled { get; set; }
        public bool ConfigureAuditOnServers { get; set; } = true;

        public string UserAccount { get; set; }
        public string UserPassword { get; set; }

        public Dictionary<BaseEntry, NetworkCredential> EntryList { get; } = new Dictionary<BaseEntry, NetworkCredential>();
        public Dictionary<BaseEntry, ItemDisplayInfo> EntryDisplayInfo { get; } = new Dictionary<BaseEntry, ItemDisplayInfo>();

        public Configuration Configuration { get; set; } = new Configuration();
        public SitSettings SitSettings { get; set; } = new SitSettings();
        public SoftwareProviderSettings SoftwareProviderSettings { get; set; } = new SoftwareProviderSettings();
        public ReportingSettings ReportingSettings { get; set; } = new ReportingSettings();
        public LtsArchiveSettings LtsArchiveSettings { get; set; } = new LtsArchiveSettings();
        public ServerDiscoveryOptions DiscoveryOptions { get; set; } = ServerDiscoveryOptions.Default;
        public ThreadLimits ThreadLimits { get; set; } = new ThreadLimits();
        public TimeLimits TimeLimits { get; set; } = new TimeLimits();

        public List<string> OmitActivityRecords { get; set; } = new List<string>();
        public List<string> EmailAddresses { get; } = new List<string>();
        public bool EnableActivitySummary { get; set; }
        public bool IsEmailAttachment { get; set; }
        public bool CompressAttachment { get; set; }
        public int ActivityRecordCount { get; set; } = 1000;

        public string AuditArchivePath { get; set; }
        public int CriticalEmptySpace { get; set; }
        public int SitSnapshotCollectionPeriodMinutes { get; set; }

        public int DataCollectionPeriodSeconds { get; set; }
        public int MaxAgentInactivityMinutes { get; set; }
        public int MaxTargetServerInactivityMinutes { get; set; }
        public int ForcedDataCollectionAgentTimeLimitMinutes { get; set; }
        public int AuditAutoConfPeriodMinutes { get; set; }
        public int MaxLogonTokenLifeTimeSeconds { get; set; }
        public int EtsLogRemoveRetentionMinutes { get; set; }
        public long EtsLogRotationMaxBytes { get; set; }
        public string CollectEventLogsFineTuning { get; set; }
        public int LogCollectingTimeoutMinutes { get; set; }
        public bool RemoveOldSnapshotAndEventLogs { get; set; }

        public TwinStorageSettings ActivityQueueStorage { get; set; }
        public TwinStorageSettings ActivitySummaryStorage { get; set; }

        public string NaAgentEndpointName { get; set; }
        public int AgentServerDiscoverySlotCount { get; set; }
        public int AgentServerProcessingSlotCount { get; set; }
        public int AgentConfigPullPeriodSeconds { get; set; }
        public int AgentConfigPullRandomOffsetSeconds { get; set; }
        public int AgentNoTragetConfigPullPeriodSeconds { get; set; }
        public int AgentInactiveAgentConfigPullPeriodSeconds { get; set; }
        public int AgentMaxConfigAgeSeconds { get; set; }
        public int AgentMpRepopulationIntervalSeconds { get; set; }
        public int AgentCpuRate { get; set; }
        public Throttling.CpuLimitEngine AgentCpuRateLimitEngine { get; set; }
        public uint AgentTraceLevel { get; set; }
        public string AgentWachdogPolicy { get; set; }
        public TwinStorageSettings AgentActivityQueueStorage { get; set; }
        public TwinStorageSettings AgentHealthLogStorage { get; set; }

        /// <summary>
        /// Whether the configuration audits the registry (general keys or their default values).
        /// </summary>
        public static bool IsRegistryNeed(Configuration config)
        {
            return config.Audit[ReportFlags.RegistryGeneral] || config.Audit[ReportFlags.RegistryDefaultValues];
        }

        /// <summary>
        /// Whether the configuration audits the DNS server (its settings or its records).
        /// </summary>
        public static bool IsDNSNeed(Configuration config)
        {
            return config.Audit[ReportFlags.DNSConfiguration] || config.Audit[ReportFlags.DNSResource];
        }
    }
}
