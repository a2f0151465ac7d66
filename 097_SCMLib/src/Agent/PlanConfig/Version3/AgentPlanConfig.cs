/*
 * Holds one agent's monitoring-plan settings in the third layout and builds an instance from a
 * second-layout object. The constructors create both twin-storage settings objects, and the public
 * one also records the plan id and marks the plan active. ConvertFrom accepts exactly one source
 * type, assigns the scalar and settings values in one initializer, then fills the new instance's
 * getter-only collections entry by entry. Plan items go through ConfigHelper.Convert on the way.
 */
using System;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;

namespace SCMLib.Agent.PlanConfig.Version3
{
    [Serializable]
    public class AgentPlanConfig : IConverter
    {
        /// <summary>
        /// Parameterless constructor, used by the conversion below. It fills only the two storage
        /// settings and leaves Active false until a caller sets it.
        /// </summary>
        protected AgentPlanConfig()
        {
            ActivityQueueStorage = new TaskInfo.Version3.TwinStorageSettings();
            HealthLogStorage = new TaskInfo.Version3.TwinStorageSettings();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so both storage settings exist before the
        /// plan id is stored and Active is set to true.
        /// </summary>
        public AgentPlanConfig(string mpId)
            : this()
        {
            MonitoringPlanId = mpId;
            Active = true;
        }

        public TransitionMode TransitionMode { get; set; }

        public bool Active { get; set; }

        public bool SitEnabled { get; set; }

        public bool ConfigureAuditAuto { get; set; }

        public string HostAddress { get; set; }

        public int HostPort { get; set; }

        public string MonitoringPlanId { get; set; }

        public string MonitoringPlanName { get; set; }

        public TaskInfo.Version3.Configuration Config { get; set; }

        public TaskInfo.Version3.SoftwareProviderSettings SoftwareProviderSettings { get; set; }

        /// <summary>
        /// Serialized as the AgentServerNameList array. The set ignores case, so "SRV01" and
        /// "srv01" count as one alias: the first one added is kept and the later Add does nothing.
        /// </summary>
        [XmlArray(ElementName = "AgentServerNameList")]
        public System.Collections.Generic.HashSet<string> AgentAliases { get; } = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Getter-only, like the other collections here, so callers and ConvertFrom add entries to
        /// the existing instance instead of replacing it.
        /// </summary>
        public System.Collections.ObjectModel.Collection<Version2.MonitoringPlanItem> ItemList { get; } = new System.Collections.ObjectModel.Collection<Version2.MonitoringPlanItem>();

        public int ServerDiscoverySlotCount { get; set; }

        public int ServerProcessingSlotCount { get; set; }

        public int DataCollectionPeriodSeconds { get; set; }

        public int SitIntervalMinutes { get; set; }

        public int MaxTargerServerInactivityMinutes { get; set; }

        public int AuditAutoConfPeriodMinutes { get; set; }

        public int MaxLogonTokenLifeTimeSeconds { get; set; }

        public int MpRepopulationIntervalSeconds { get; set; }

        public int ConfigPullPeriodSeconds { get; set; }

        public int ConfigPullRandomOffsetSeconds { get; set; }

        public int NoTargetConfigPullPeriodSeconds { get; set; }

        public int InactiveAgentConfigPullPeriodSeconds { get; set; }

        public int MaxConfigAgeSeconds { get; set; }

        public TaskInfo.Version3.TwinStorageSettings ActivityQueueStorage { get; set; }

        public TaskInfo.Version3.TwinStorageSettings HealthLogStorage { get; set; }

        public System.Collections.ObjectModel.Collection<string> OmitReportLines { get; } = new System.Collections.ObjectModel.Collection<string>();

        public System.Collections.ObjectModel.Collection<string> OmitStoreLines { get; } = new System.Collections.ObjectModel.Collection<string>();

        public System.Collections.ObjectModel.Collection<string> CustomRegistryKeyLines { get; } = new System.Collections.ObjectModel.Collection<string>();

        public System.Collections.ObjectModel.Collection<string> OmitCollectLines { get; } = new System.Collections.ObjectModel.Collection<string>();

        public System.Collections.ObjectModel.Collection<string> OmitSitCollectLines { get; } = new System.Collections.ObjectModel.Collection<string>();

        public System.Collections.ObjectModel.Collection<string> OmitErrorLines { get; } = new System.Collections.ObjectModel.Collection<string>();

        /// <summary>
        /// A List rather than a Collection, which is why ConvertFrom can copy it with a single
        /// AddRange.
        /// </summary>
        public System.Collections.Generic.List<string> CompressionListLines { get; } = new System.Collections.Generic.List<string>();

        public long EtsLogRotationMaxBytes { get; set; }

        public int EtsLogRemoveRetentionMinutes { get; set; }

        /// <summary>
        /// Default used only when nothing assigns it; ConvertFrom overwrites it with the source
        /// value.
        /// </summary>
        public string UseDotNetToCollectEventLogs { get; set; } = "DotNet";

        /// <summary>
        /// ConvertFrom never assigns this, so a converted plan always has 120 here.
        /// </summary>
        public int LogCollectingTimeoutMinutes { get; set; } = 120;

        public bool RemoveOldSnapshotAndEventLogs { get; set; }

        public Throttling.CpuLimitEngine CpuRateLimitEngine { get; set; }

        public int CpuRate { get; set; }

        public int FreeSpaceLowLimitMB { get; set; }

        /// <summary>
        /// Default trace level for a newly built instance; ConvertFrom replaces it with the
        /// source's value.
        /// </summary>
        public uint AgentTraceLevel { get; set; } = 0x19;

        public string AgentWatchdogPolicy { get; set; }

        /// <summary>
        /// This method should return the system Types from which
        /// this type of object could be converted.
        /// </summary>
        public System.Collections.Generic.ICollection<Type> CanConvertFrom() => new Type[] { typeof(Version2.AgentPlanConfig) };

        /// <summary>
        /// Converts object of supported type (represented as Collection returned by
        /// CanConvertFrom method) to this type
        /// </summary>
        public object ConvertFrom(object agentPlanConfig)
        {
            // A null source is rejected before any type inspection.
            if (agentPlanConfig == null)
            {
                throw new ArgumentNullException(nameof(agentPlanConfig));
            }

            // Compares exact runtime types, so an object of a class derived from
            // Version2.AgentPlanConfig is rejected here even though the cast below would accept
            // it.
            if (agentPlanConfig.GetType() != typeof(Version2.AgentPlanConfig))
            {
                throw new ArgumentOutOfRangeException(string.Format("Unsupported type {0}.", agentPlanConfig.GetType()));
            }

            Version2.AgentPlanConfig tmpAgentPlanConfig = (Version2.AgentPlanConfig)agentPlanConfig;

            // The parameterless constructor runs first, then this initializer replaces its two
            // storage settings with the source's values. LogCollectingTimeoutMinutes,
            // RemoveOldSnapshotAndEventLogs and AgentWatchdogPolicy are not listed and keep their
            // defaults of 120, false and null.
            AgentPlanConfig newAgentPlanConfig = new AgentPlanConfig()
            {
                TransitionMode = tmpAgentPlanConfig.TransitionMode,
                Active = tmpAgentPlanConfig.Active,
                SitEnabled = tmpAgentPlanConfig.SitEnabled,
                ConfigureAuditAuto = tmpAgentPlanConfig.ConfigureAuditAuto,
                HostAddress = tmpAgentPlanConfig.HostAddress,
                HostPort = tmpAgentPlanConfig.HostPort,
                MonitoringPlanId = tmpAgentPlanConfig.MonitoringPlanId,
                MonitoringPlanName = tmpAgentPlanConfig.MonitoringPlanName,
                Config = tmpAgentPlanConfig.Config,
                SoftwareProviderSettings = tmpAgentPlanConfig.SoftwareProviderSettings,
                ServerDiscoverySlotCount = tmpAgentPlanConfig.ServerDiscoverySlotCount,
                ServerProcessingSlotCount = tmpAgentPlanConfig.ServerProcessingSlotCount,
                DataCollectionPeriodSeconds = tmpAgentPlanConfig.DataCollectionPeriodSeconds,
                SitIntervalMinutes = tmpAgentPlanConfig.SitIntervalMinutes,
                MaxTargerServerInactivityMinutes = tmpAgentPlanConfig.MaxTargerServerInactivityMinutes,
                AuditAutoConfPeriodMinutes = tmpAgentPlanConfig.AuditAutoConfPeriodMinutes,
                MaxLogonTokenLifeTimeSeconds = tmpAgentPlanConfig.MaxLogonTokenLifeTimeSeconds,
                MpRepopulationIntervalSeconds = tmpAgentPlanConfig.MpRepopulationIntervalSeconds,
                ConfigPullPeriodSeconds = tmpAgentPlanConfig.ConfigPullPeriodSeconds,
                ConfigPullRandomOffsetSeconds = tmpAgentPlanConfig.ConfigPullRandomOffsetSeconds,
                NoTargetConfigPullPeriodSeconds = tmpAgentPlanConfig.NoTargetConfigPullPeriodSeconds,
                InactiveAgentConfigPullPeriodSeconds = tmpAgentPlanConfig.InactiveAgentConfigPullPeriodSeconds,
                MaxConfigAgeSeconds = tmpAgentPlanConfig.MaxConfigAgeSeconds,
                ActivityQueueStorage = tmpAgentPlanConfig.ActivityQueueStorage,
                HealthLogStorage = tmpAgentPlanConfig.HealthLogStorage,
                EtsLogRotationMaxBytes = tmpAgentPlanConfig.EtsLogRotationMaxBytes,
                EtsLogRemoveRetentionMinutes = tmpAgentPlanConfig.EtsLogRemoveRetentionMinutes,
                UseDotNetToCollectEventLogs = tmpAgentPlanConfig.UseDotNetToCollectEventLogs,
                CpuRateLimitEngine = tmpAgentPlanConfig.CpuRateLimitEngine,
                CpuRate = tmpAgentPlanConfig.CpuRate,
                FreeSpaceLowLimitMB = tmpAgentPlanConfig.FreeSpaceLowLimitMB,
                AgentTraceLevel = tmpAgentPlanConfig.AgentTraceLevel,
            };
            // Aliases go through the case-insensitive set, so source entries that differ only in
            // letter case collapse to the first one seen.
            foreach (string agentAlias in tmpAgentPlanConfig.AgentAliases)
            {
                newAgentPlanConfig.AgentAliases.Add(agentAlias);
            }

            // Receives the out flag from each ConfigHelper.Convert call. Every iteration
            // overwrites it.
            bool converted = false;
            // Each item is converted by ConfigHelper.Convert and appended, so the new list keeps
            // the source order and has one entry per source item.
            foreach (Version2.MonitoringPlanItem monitoringPlanItem in tmpAgentPlanConfig.ItemList)
            {
                Version2.MonitoringPlanItem newItem = ConfigHelper.Convert<Version2.MonitoringPlanItem>(monitoringPlanItem, out converted);
                newAgentPlanConfig.ItemList.Add(newItem);
            }

            // Collection<T> has no AddRange, so each line list is copied with its own loop. Order
            // and duplicates are kept as in the source.
            foreach (string omitReportLine in tmpAgentPlanConfig.OmitReportLines)
            {
                newAgentPlanConfig.OmitReportLines.Add(omitReportLine);
            }

            foreach (string omitStoreLine in tmpAgentPlanConfig.OmitStoreLines)
            {
                newAgentPlanConfig.OmitStoreLines.Add(omitStoreLine);
            }

            foreach (string customRegistryKeyLine in tmpAgentPlanConfig.CustomRegistryKeyLines)
            {
                newAgentPlanConfig.CustomRegistryKeyLines.Add(customRegistryKeyLine);
            }

            foreach (string omitCollectLine in tmpAgentPlanConfig.OmitCollectLines)
            {
                newAgentPlanConfig.OmitCollectLines.Add(omitCollectLine);
            }

            foreach (string omitSitCollectLine in tmpAgentPlanConfig.OmitSitCollectLines)
            {
                newAgentPlanConfig.OmitSitCollectLines.Add(omitSitCollectLine);
            }

            foreach (string omitErrorLine in tmpAgentPlanConfig.OmitErrorLines)
            {
                newAgentPlanConfig.OmitErrorLines.Add(omitErrorLine);
            }

            // Same copy as the loops above, done in one call because this property is a List.
            newAgentPlanConfig.CompressionListLines.AddRange(tmpAgentPlanConfig.CompressionListLines);

            // Returned as object to satisfy IConverter. Callers cast it back to this type.
            return newAgentPlanConfig;
        }
    }
}
