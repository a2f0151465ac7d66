using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SCMLib.ConfigVersion;
using SCMLib.Throttling;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.Agent.PlanConfig.Version1
{
    /// <summary>
    /// Class for processing the Agent "monitoring plan configuration" found in the Notification Service storage and elsewhere.
    /// Version self-identifies using Version attribute.
    /// Implements IConverter to facilitate version conversion.
    /// </summary>
    [Serializable]
    public class AgentPlanConfig : IConverter
    {
        // XML serializer requires default constructors

        /// <summary>
        /// Default constructor. Initializes storages.
        /// </summary>
        protected AgentPlanConfig()
        {
            // The storages are created here so that a deserialized plan whose XML lacks these
            // elements still has non-null storage settings.
            ActivityQueueStorage = new TwinStorageSettings();
            HealthLogStorage = new TwinStorageSettings();
        }

        /// <summary>
        /// Convenience constructor:
        /// new AgentPlanConfig()
        /// {
        ///     Active = true,
        ///     MonitoringPlanId = mpId
        /// };
        /// </summary>
        public AgentPlanConfig(string mpId) : this()
        {
            // Active is set to true only on this path; the parameterless constructor leaves it
            // false, which is the value the XML serializer produces when the element is missing.
            MonitoringPlanId = mpId;
            Active = true;
        }


        /// <summary>
        /// Aliases are compared without regard to case, so two host names differing only in letter
        /// case count as one alias.
        /// </summary>
        private readonly HashSet<string> m_AgentAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The collections are readonly and exposed through getters only; the XML serializer fills
        /// them by adding to the existing instances, and callers change their contents rather than
        /// replacing them.
        /// </summary>
        private readonly Collection<MonitoringPlanItem> m_Items = new Collection<MonitoringPlanItem>();

        private TransitionMode m_TransitionMode;
        private bool m_Active;
        private bool m_SitEnabled;
        private bool m_ConfigureAuditAuto;
        private string m_HostAddress;
        private int m_HostPortNumber;
        private string m_MonitoringPlanId;
        private string m_MonitoringPlanName;
        private Configuration m_Config;
        private SoftwareProviderSettings m_SoftwareProviderSettings;

        private int m_ServerDiscoverySlotCount;
        private int m_ServerProcessingSlotCount;

        private int m_CollectPeriodSeconds;
        private int m_SitIntervalMinutes;
        private int m_MaxTargetServerInactivityMinutes;
        private int m_AuditAutoConfPeriodMinutes;
        private int m_MaxLogonTokenLifeTimeSeconds;
        private int m_MpRepopulationIntervalSeconds;
        private int m_ConfigPullPeriodSeconds;
        private int m_ConfigPullRandomSeconds;
        private int m_NoTargetConfigPullPeriodSeconds;
        private int m_InactiveAgentConfigPullPeriodSeconds;
        private int m_MaxConfigAgeSeconds;
        private TwinStorageSettings m_ActivityQueueStorage;
        private TwinStorageSettings m_HealthLogStorage;

        private readonly Collection<string> m_OmitActionTypesToReport = new Collection<string>();
        private readonly Collection<string> m_OmitActionTypes = new Collection<string>();
        private readonly Collection<string> m_CustomRegistryKeyLines = new Collection<string>();


        private readonly Collection<string> m_OmitCollectLines = new Collection<string>();
        private readonly Collection<string> m_OmitSitCollectLines = new Collection<string>();
        private readonly Collection<string> m_OmitErrorLines = new Collection<string>();
        /// <summary>
        /// Unlike the other line lists this is a List, which allows AddRange during conversion.
        /// </summary>
        private readonly List<string> m_CompressionListLines = new List<string>();

        /// <summary>
        /// Zero is the stated default for rotation size.
        /// </summary>
        private long m_EtsLogRotationMaxBytes = 0;
        private int m_EtsLogRemoveRetentionMinutes;

        /// <summary>
        /// Held as text rather than a bool; the default is the string "False", so readers must
        /// parse it and consider values other than "True" and "False".
        /// </summary>
        private string m_UseDotNetToCollectEventLogs = "False";
        private bool m_RemoveOldSnapshotAndEventLogs = false;
        private CpuLimitEngine m_CpuRateLimitEngine;

        private int m_CpuRate;
        private int m_FreeSpaceLowLimitMB = 0;
        /// <summary>
        /// 25 is 0x19, so the bits 0x01, 0x08 and 0x10 are set by default.
        /// </summary>
        private uint m_AgentTraceLevel = 25;
        /// <summary>
        /// Stays null unless set, and ConvertFrom does not set it, so an upgraded plan always has
        /// no watchdog policy.
        /// </summary>
        private string m_AgentWatchdogPolicy = null;



        /// <summary>
        /// TransitionMode is deprecated and has no meaning.
        /// </summary>
        public TransitionMode TransitionMode
        {
            get => m_TransitionMode;
            set => m_TransitionMode = value;
        }

        /// <summary>
        /// Indicates if this monitoring plan is in effect.
        /// </summary>
        public bool Active
        {
            get => m_Active;
            set => m_Active = value;
        }

        /// <summary>
        /// Indicates whether SIT is enabled for this monitoring plan.
        /// </summary>
        public bool SitEnabled
        {
            get => m_SitEnabled;
            set => m_SitEnabled = value;
        }

        /// <summary>
        /// Indicates whether to configure native audit for this monitoring plan.
        /// </summary>
        public bool ConfigureAuditAuto
        {
            get => m_ConfigureAuditAuto;
            set => m_ConfigureAuditAuto = value;
        }

        /// <summary>
        /// The host address of the Change Notification Service that manages the Agent's Monitoring Plan.
        /// Typically this is just the computer name or can be a WCF endpoint.
        /// </summary>
        public string HostAddress
        {
            get => m_HostAddress;
            set => m_HostAddress = value;
        }

        /// <summary>
        /// The port supplied by HostAddress.
        /// </summary>
        public int HostPort
        {
            get => m_HostPortNumber;
            set => m_HostPortNumber = value;
        }

        /// <summary>
        /// Identifies this plan's monitoring plan.
        /// </summary>
        public string MonitoringPlanId
        {
            get => m_MonitoringPlanId;
            set =>  m_MonitoringPlanId = value;
        }

        /// <summary>
        /// The name of the Monitoring Plan that this plan is applicable to.
        /// </summary>
        public string MonitoringPlanName
        {
            get => m_MonitoringPlanName;
            set => m_MonitoringPlanName = value;
        }

        /// <summary>
        /// The Config of the Monitoring Plan.
        /// </summary>
        public Configuration Config
        {
            get => m_Config;
            set => m_Config = value;
        }

        /// <summary>
        /// Software provider settings.
        /// </summary>
        public SoftwareProviderSettings SoftwareProviderSettings
        {
            get => m_SoftwareProviderSettings;
            set => m_SoftwareProviderSettings = value;
        }

        /// <summary>
        /// Gets the host name (or host names, if they have been aliased) of the monitored host.
        /// This is used by the Agent to identify itself.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(ElementName = "AgentServerNameList")]
        public HashSet<string> AgentAliases => m_AgentAliases;

        /// <summary>
        /// Target servers to monitor.
        /// </summary>
        public Collection<MonitoringPlanItem> ItemList => m_Items;

        /// <summary>
        /// Indicates how many threads to use to discover target server for ItemList
        /// </summary>
        public int ServerDiscoverySlotCount
        {
            get => m_ServerDiscoverySlotCount;
            set => m_ServerDiscoverySlotCount = value;
        }

        /// <summary>
        /// Indicates how many threads to use to target servers monitored by this plan.
        /// </summary>
        public int ServerProcessingSlotCount
        {
            get => m_ServerProcessingSlotCount;
            set => m_ServerProcessingSlotCount = value;
        }

        /// <summary>
        /// Controls the rate at which monitored data is collected from a target server.
        /// </summary>
        public int DataCollectionPeriodSeconds
        {
            get => m_CollectPeriodSeconds;
            set => m_CollectPeriodSeconds = value;
        }

        /// <summary>
        /// Controls the SIT intervals for servers using SIT.
        /// </summary>
        public int SitIntervalMinutes
        {
            get => m_SitIntervalMinutes;
            set => m_SitIntervalMinutes = value;
        }

        /// <summary>
        /// Maximum target server inactivity in minutes.
        /// </summary>
        public int MaxTargerServerInactivityMinutes
        {
            get => m_MaxTargetServerInactivityMinutes;
            set => m_MaxTargetServerInactivityMinutes = value;
        }

        /// <summary>
        /// Controls the Audit Auto Configuration Task interval.
        /// </summary>
        public int AuditAutoConfPeriodMinutes
        {
            get => m_AuditAutoConfPeriodMinutes;
            set => m_AuditAutoConfPeriodMinutes = value;
        }

        /// <summary>
        /// Maximum lifetime of a logon token in seconds.
        /// </summary>
        public int MaxLogonTokenLifeTimeSeconds
        {
            get => m_MaxLogonTokenLifeTimeSeconds;
            set => m_MaxLogonTokenLifeTimeSeconds = value;
        }

        /// <summary>
        /// Interval to check MPs being obsolete and not-applicable.
        /// </summary>
        public int MpRepopulationIntervalSeconds
        {
            get => m_MpRepopulationIntervalSeconds;
            set => m_MpRepopulationIntervalSeconds = value;
        }

        /// <summary>
        /// Time between config pulls from the CNS.
        /// Units: seconds.
        /// Use in combination with ConfigPullRandomOffsetSeconds to provide
        /// a "fuzzy" pull interval to avoid repeated collision of agent threads.
        /// </summary>
        public int ConfigPullPeriodSeconds
        {
            // Seconds. Combined with ConfigPullRandomOffsetSeconds to spread pulls out; for
            // example a 300 second period with a 30 second offset spreads pulls across a window
            // around 300 seconds.
            get => m_ConfigPullPeriodSeconds;
            set => m_ConfigPullPeriodSeconds = value;
        }

        /// <summary>
        /// When determining the config pull period to use, modulate the period
        /// by this offset.
        /// Units: seconds.
        /// Use in combination with ConfigPullPeriodSeconds to provide
        /// a "fuzzy" pull interval to avoid repeated collision of agent threads.
        /// </summary>
        public int ConfigPullRandomOffsetSeconds
        {
            get => m_ConfigPullRandomSeconds;
            set => m_ConfigPullRandomSeconds = value;
        }

        /// <summary>
        /// Config Pull Interval period when there are no servers for this monitoring plan.
        /// </summary>
        public int NoTargetConfigPullPeriodSeconds
        {
            // Seconds, used instead of ConfigPullPeriodSeconds when the plan has no target
            // servers.
            get => m_NoTargetConfigPullPeriodSeconds;
            set => m_NoTargetConfigPullPeriodSeconds = value;
        }

        /// <summary>
        /// Config Pull Interval period where all servers are inactive for this monitoring plan.
        /// </summary>
        public int InactiveAgentConfigPullPeriodSeconds
        {
            // Seconds, used when every server in the plan is inactive.
            get => m_InactiveAgentConfigPullPeriodSeconds;
            set => m_InactiveAgentConfigPullPeriodSeconds = value;
        }

        /// <summary>
        /// Maximum age of the configuration in seconds.
        /// </summary>
         public int MaxConfigAgeSeconds
        {
            get => m_MaxConfigAgeSeconds;
            set => m_MaxConfigAgeSeconds = value;
        }

        /// <summary>
        /// Storage settings of the actions queue.
        /// </summary>
        public TwinStorageSettings ActivityQueueStorage
        {
            get => m_ActivityQueueStorage;
            set => m_ActivityQueueStorage = value;
        }

        /// <summary>
        /// Storage settings of the health log entries queue.
        /// </summary>
        public TwinStorageSettings HealthLogStorage
        {
            get => m_HealthLogStorage;
            set => m_HealthLogStorage = value;
        }

        /// <summary>
        /// This Collection lists actions or action types to omit from reporting.
        /// </summary>
        public Collection<string> OmitReportLines => m_OmitActionTypesToReport;

        /// <summary>
        /// This Collection lists actions or action types to omit from the storages.
        /// </summary>
        public Collection<string> OmitStoreLines => m_OmitActionTypes;

        /// <summary>
        /// This Collection lists registry keys agent will watch for changes
        /// </summary>
        public Collection<string> CustomRegistryKeyLines => m_CustomRegistryKeyLines;

        /// <summary>
        /// This Collection lists actions or action types to omit from data collection by Agent's Data Collector.
        /// </summary>
        public Collection<string> OmitCollectLines => m_OmitCollectLines;

        /// <summary>
        /// This Collection lists SIT actions or SIT action types to omit from data collection by Agent's Data Collector.
        /// </summary>
        public Collection<string> OmitSitCollectLines => m_OmitSitCollectLines;

        /// <summary>
        /// This Collection lists error lines to omit.
        /// </summary>
        public Collection<string> OmitErrorLines => m_OmitErrorLines;


        /// <summary>
        /// Comprises an instruction list how to perform compression of collected data.
        /// </summary>
        public List<string> CompressionListLines => m_CompressionListLines;


        /// <summary>
        /// The maximum space (in bytes) the ETS Log files are allowed to fill before its rolled-over into a new ETS file. 
        /// Default is 0.
        /// </summary>
        public long EtsLogRotationMaxBytes
        {
            get => m_EtsLogRotationMaxBytes;
            set => m_EtsLogRotationMaxBytes = value;
        }

        /// <summary>
        /// The time interval in minutes after which the ETS log file is removed from the Agent working directory. 
        /// Default is 0.
        /// </summary>
        public int EtsLogRemoveRetentionMinutes
        {
            get => m_EtsLogRemoveRetentionMinutes;
            set => m_EtsLogRemoveRetentionMinutes = value;
        }

        /// <summary>
        /// Indicates whether the Agent collects event logs using .NET.
        /// </summary>
        public string UseDotNetToCollectEventLogs
        {
            // ConvertFrom does not copy this value, so an upgraded plan keeps the "False" default.
            get => m_UseDotNetToCollectEventLogs;
            set => m_UseDotNetToCollectEventLogs = value;
        }

        /// <summary>
        /// Indicates whether old snapshot and event logs are removed. Default is false.
        /// </summary>
        public bool RemoveOldSnapshotAndEventLogs
        {
            // ConvertFrom does not copy this value, so an upgraded plan keeps false.
            get => m_RemoveOldSnapshotAndEventLogs;
            set => m_RemoveOldSnapshotAndEventLogs = value;
        }
        /// <summary>
        /// The engine used to limit the CPU rate.
        /// </summary>
        public CpuLimitEngine CpuRateLimitEngine
        {
            get => m_CpuRateLimitEngine;
            set => m_CpuRateLimitEngine = value;
        }

        /// <summary>
        /// The CPU rate limit of the Agent.
        /// </summary>
        public int CpuRate
        {
            get => m_CpuRate;
            set => m_CpuRate = value;
        }


        /// <summary>
        /// Sets the minimum space (in MB) the Agent must have to be able to process actions. 
        /// Default is 0.
        /// </summary>
        public int FreeSpaceLowLimitMB
        {
            get => m_FreeSpaceLowLimitMB;
            set => m_FreeSpaceLowLimitMB = value;
        }

        /// <summary>
        /// Controls events written to the Agent trace log, as a bit mask.
        /// Default value is 25 (hexadecimal 0x19).
        /// </summary>
        public uint AgentTraceLevel
        {
            // ConvertFrom does not copy this value, so an upgraded plan keeps 25.
            get => m_AgentTraceLevel;
            set => m_AgentTraceLevel = value;
        }

        public string AgentWatchdogPolicy
        {
            get => m_AgentWatchdogPolicy;
            set => m_AgentWatchdogPolicy = value;
        }
        #region IConverter Members

        /// <summary>
        /// Returns a read-only collection of
        /// types which this class can be converted from.
        /// </summary>
        public ICollection<Type> CanConvertFrom()
        {
            // Only Version0 is listed, so a newer settings version reaches this class by
            // converting one step at a time. A new source type must be added here and handled in
            // ConvertFrom together.
            return new Type[] { typeof(Version0.AgentPlanConfig) };
        }

        /// <summary>
        /// Converts an object to the type of this class.
        /// Source type should be returned by one of the
        /// members of the collection obtained from
        /// CanConvertFrom.
        /// </summary>
        public object ConvertFrom(object agentPlanConfig)
        {
            // A null argument is rejected before the type check, which would otherwise fail
            // calling GetType on null.
            if (agentPlanConfig == null)
                throw new ArgumentNullException("agentPlanConfig");
            // The type must match exactly, so a class derived from Version0.AgentPlanConfig is
            // rejected even though the cast below would accept it.
            if (agentPlanConfig.GetType() != typeof(Version0.AgentPlanConfig))
                throw new ArgumentOutOfRangeException(String.Format("The parameter agentPlanConfig should be of type '{0}'", agentPlanConfig.GetType()));
            // The cast cannot fail here, because the exact type has already been checked.
            Version0.AgentPlanConfig oldConfig = (Version0.AgentPlanConfig)agentPlanConfig;
            // Built through the protected constructor, so both storages start fresh but are then
            // replaced by the Version0 instances, and Active takes the stored value instead of the
            // true set by the string constructor.
            AgentPlanConfig newConfig = new AgentPlanConfig
            {
                TransitionMode = oldConfig.TransitionMode,
                Active = oldConfig.Active,
                SitEnabled = oldConfig.SitEnabled,
                ConfigureAuditAuto = oldConfig.ConfigureAuditAuto,
                HostAddress = oldConfig.HostAddress,
                HostPort = oldConfig.HostPort,
                MonitoringPlanId = oldConfig.MonitoringPlanId,
                MonitoringPlanName = oldConfig.MonitoringPlanName,
                Config = oldConfig.Config,
                SoftwareProviderSettings = oldConfig.SoftwareProviderSettings,

                ServerDiscoverySlotCount = oldConfig.ServerDiscoverySlotCount,
                ServerProcessingSlotCount = oldConfig.ServerProcessingSlotCount,
                DataCollectionPeriodSeconds = oldConfig.DataCollectionPeriodSeconds,
                SitIntervalMinutes = oldConfig.SitIntervalMinutes,
                MaxTargerServerInactivityMinutes = oldConfig.MaxTargerServerInactivityMinutes,
                AuditAutoConfPeriodMinutes = oldConfig.AuditAutoConfPeriodMinutes,
                MaxLogonTokenLifeTimeSeconds = oldConfig.MaxLogonTokenLifeTimeSeconds,
                MpRepopulationIntervalSeconds = oldConfig.MpRepopulationIntervalSeconds,
                ConfigPullPeriodSeconds = oldConfig.ConfigPullPeriodSeconds,
                ConfigPullRandomOffsetSeconds = oldConfig.ConfigPullRandomOffsetSeconds,
                NoTargetConfigPullPeriodSeconds = oldConfig.NoTargetConfigPullPeriodSeconds,
                InactiveAgentConfigPullPeriodSeconds = oldConfig.InactiveAgentConfigPullPeriodSeconds,
                MaxConfigAgeSeconds = oldConfig.MaxConfigAgeSeconds,
                ActivityQueueStorage = oldConfig.ActivityQueueStorage,
                HealthLogStorage = oldConfig.HealthLogStorage,
                EtsLogRotationMaxBytes =  oldConfig.EtsLogRotationMaxBytes,
                EtsLogRemoveRetentionMinutes = oldConfig.EtsLogRemoveRetentionMinutes,
                CpuRateLimitEngine = oldConfig.CpuRateLimitEngine,
                CpuRate = oldConfig.CpuRate,
                FreeSpaceLowLimitMB = oldConfig.FreeSpaceLowLimitMB

    };
            // Version0 keeps the names in AgentServerNameList; adding them to the case-insensitive
            // set drops names that differ only in letter case, so the alias count can be lower
            // than the source list count.
            foreach (string name in oldConfig.AgentServerNameList)
                newConfig.AgentAliases.Add(name);
            // Items are added in source order; a null item list in the source would throw here.
            foreach (Version0.MonitoringPlanItem oldTarget in oldConfig.ItemList)
            {
                bool changed = false;
                // Each plan item is upgraded on its own through ConfigHelper; the changed flag is
                // required by the call but is not used here, since every item is added whatever
                // its result.
                MonitoringPlanItem newTargetElement = (MonitoringPlanItem)ConfigHelper.Convert<MonitoringPlanItem>(oldTarget, out changed);
                newConfig.ItemList.Add(newTargetElement);
            }
            // The filter lists have getters only, so they cannot go in the initializer above and
            // are filled item by item into the collections the new object already owns, keeping
            // order and duplicates.
            foreach (string actionToOmitFromReports in oldConfig.OmitReportLines)
                newConfig.OmitReportLines.Add(actionToOmitFromReports);
            foreach (string actionToOmitFromStores in oldConfig.OmitStoreLines)
                newConfig.OmitStoreLines.Add(actionToOmitFromStores);
            foreach (string registryKey in oldConfig.CustomRegistryKeyLines)
                newConfig.CustomRegistryKeyLines.Add(registryKey);
            foreach (string actionToOmitFromCollect in oldConfig.OmitCollectLines)
                newConfig.OmitCollectLines.Add(actionToOmitFromCollect);
            foreach (string actionToOmitFromSitCollect in oldConfig.OmitSitCollectLines)
                newConfig.OmitSitCollectLines.Add(actionToOmitFromSitCollect);
            foreach (string actionToOmitFromError in oldConfig.OmitErrorLines)
                newConfig.OmitErrorLines.Add(actionToOmitFromError);
            // The compression list is a List, so its lines are copied in one AddRange call,
            // keeping their order and any duplicates.
            newConfig.CompressionListLines.AddRange(oldConfig.CompressionListLines);
            // The returned object is this class even when it is called through another instance;
            // the instance's own state is not read.
            return newConfig;
        }

        #endregion
    }
}
