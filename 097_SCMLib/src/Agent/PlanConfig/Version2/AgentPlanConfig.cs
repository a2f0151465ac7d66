/*
 * Holds the version 2 settings of an agent's monitoring plan as a serializable object, and builds
 * itself from a Version1.AgentPlanConfig through the IConverter members. Scalar settings live in
 * private fields behind plain get/set properties, while every list-like setting is a readonly
 * field exposed only through a getter, so callers and the converter fill those lists in place
 * rather than replacing them. ConvertFrom first checks that the input is exactly the version 1
 * type, then assigns the scalar and object settings in one object initializer. After that it
 * copies each collection entry by entry, and runs plan items through ConfigHelper.Convert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SCMLib.ConfigVersion;
using SCMLib.Throttling;
using SCMLib.TaskInfo.Version3;
using System.Xml.Serialization;

namespace SCMLib.Agent.PlanConfig.Version2
{
    [Serializable]
    public class AgentPlanConfig : IConverter
    {
        /// <summary>
        /// Agent aliases compare with OrdinalIgnoreCase, so "HostA" and "hosta" are one entry;
        /// adding the second spelling returns false and the first spelling is kept.
        /// </summary>
        private readonly HashSet<string> agentServerNameList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private TransitionMode transitionMode;
        private bool active;
        private bool sitEnabled;
        private bool configureAuditAuto;
        private string hostAddress;
        private int hostPort;
        private string monitoringPlanId;
        private string monitoringPlanName;
        private Configuration configuration;
        /// <summary>
        /// Readonly and exposed without a setter, so the same collection instance lives for the
        /// whole life of the object and is only ever filled, never swapped.
        /// </summary>
        private readonly Collection<MonitoringPlanItem> monitoringPlanItems = new Collection<MonitoringPlanItem>();
        private SoftwareProviderSettings softwareProviderSettings;
        private int agentServerDiscoverySlotCount;
        private int serverProcessingSlotCount;
        private int dataCollectionPeriodSeconds;
        private int sitIntervalMinutes;
        private int maxTargerServerInactivityMinutes;
        private int auditAutoConfPeriodMinutes;
        private int maxLogonTokenLifeTimeSeconds;
        private int mpRepopulationIntervalSeconds;
        private int configPullPeriodSeconds;
        private int configPullRandomOffsetSeconds;
        private int noTargetConfigPullPeriodSeconds;
        private int inactiveAgentConfigPullPeriodSeconds;
        private int maxConfigAgeSeconds;
        private TwinStorageSettings activityQueueStorage;
        private TwinStorageSettings healthLogStorage;
        /// <summary>
        /// These line collections are readonly and get-only, like the plan item list;
        /// Collection&lt;string&gt; keeps insertion order and allows duplicate lines.
        /// </summary>
        private readonly Collection<string> omitReportLines = new Collection<string>();
        private readonly Collection<string> omitStoreLines = new Collection<string>();
        private readonly Collection<string> customRegistryKeyLines = new Collection<string>();
        private readonly Collection<string> omitCollectLines = new Collection<string>();
        private readonly Collection<string> omitSitCollectLines = new Collection<string>();
        private readonly Collection<string> omitErrorLines = new Collection<string>();
        /// <summary>
        /// Unlike the other line lists this is a List&lt;string&gt;, which is what lets ConvertFrom
        /// copy it with a single AddRange call.
        /// </summary>
        private readonly List<string> compressionListLines = new List<string>();
        private long etsLogRotationMaxBytes;
        private int etsLogRemoveRetentionMinutes;
        private bool removeOldSnapshotAndEventLogs;
        private CpuLimitEngine cpuRateLimitEngine;
        private int cpuRate;
        private int freeSpaceLowLimitMB;
        /// <summary>
        /// Starts from the shared default in Constants; ConvertFrom does not assign this property,
        /// so a converted config carries this default instead of any version 1 value.
        /// </summary>
        private string useDotNetToCollectEventLogs = Constants.DefaultUseDotNetToCollectEventLogs;
        /// <summary>
        /// Initial trace level for every new instance; ConvertFrom does not assign it either, so
        /// converted configs keep this value until something sets it.
        /// </summary>
        private uint agentTraceLevel = 25u;
        private string agentWatchdogPolicy;

        /// <summary>
        /// Creates both storage settings objects so they are not null on a fresh instance; the plan
        /// id stays null and Active stays false here. ConvertFrom builds its result through this
        /// constructor, so its Active value comes only from the source.
        /// </summary>
        protected AgentPlanConfig() {
            ActivityQueueStorage = new TwinStorageSettings();
            HealthLogStorage = new TwinStorageSettings();
        }

        /// <summary>
        /// Chains to the protected constructor for the storage objects, then records the plan id
        /// and marks the plan active.
        /// </summary>
        public AgentPlanConfig(string mpId)
            : this() {
            MonitoringPlanId = mpId;
            Active = true;
        }

        public TransitionMode TransitionMode
        {
            get { return transitionMode; }
            set { transitionMode = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public bool SitEnabled
        {
            get { return sitEnabled; }
            set { sitEnabled = value; }
        }

        public bool ConfigureAuditAuto
        {
            get { return configureAuditAuto; }
            set { configureAuditAuto = value; }
        }

        public string HostAddress
        {
            get { return hostAddress; }
            set { hostAddress = value; }
        }

        public int HostPort
        {
            get { return hostPort; }
            set { hostPort = value; }
        }

        public string MonitoringPlanId
        {
            get { return monitoringPlanId; }
            set { monitoringPlanId = value; }
        }

        public string MonitoringPlanName
        {
            get { return monitoringPlanName; }
            set { monitoringPlanName = value; }
        }

        public Configuration Config
        {
            get { return configuration; }
            set { configuration = value; }
        }

        public SoftwareProviderSettings SoftwareProviderSettings
        {
            get { return softwareProviderSettings; }
            set { softwareProviderSettings = value; }
        }

        /// <summary>
        /// The XmlArray attribute names the serialized element AgentServerNameList while the
        /// property is called AgentAliases; having no setter, the set is filled through the getter.
        /// </summary>
        [XmlArray(ElementName = "AgentServerNameList")]
        public HashSet<string> AgentAliases
        {
            get { return agentServerNameList; }
        }

        /// <summary>
        /// Get-only, so plan items are added to or removed from this instance directly; ConvertFrom
        /// fills it with converted version 1 items.
        /// </summary>
        public Collection<MonitoringPlanItem> ItemList
        {
            get { return monitoringPlanItems; }
        }

        public int ServerDiscoverySlotCount
        {
            get { return agentServerDiscoverySlotCount; }
            set { agentServerDiscoverySlotCount = value; }
        }

        public int ServerProcessingSlotCount
        {
            get { return serverProcessingSlotCount; }
            set { serverProcessingSlotCount = value; }
        }

        public int DataCollectionPeriodSeconds
        {
            get { return dataCollectionPeriodSeconds; }
            set { dataCollectionPeriodSeconds = value; }
        }

        public int SitIntervalMinutes
        {
            get { return sitIntervalMinutes; }
            set { sitIntervalMinutes = value; }
        }

        public int MaxTargerServerInactivityMinutes
        {
            get { return maxTargerServerInactivityMinutes; }
            set { maxTargerServerInactivityMinutes = value; }
        }

        public int AuditAutoConfPeriodMinutes
        {
            get { return auditAutoConfPeriodMinutes; }
            set { auditAutoConfPeriodMinutes = value; }
        }

        public int MaxLogonTokenLifeTimeSeconds
        {
            get { return maxLogonTokenLifeTimeSeconds; }
            set { maxLogonTokenLifeTimeSeconds = value; }
        }

        public int MpRepopulationIntervalSeconds
        {
            get { return mpRepopulationIntervalSeconds; }
            set { mpRepopulationIntervalSeconds = value; }
        }

        public int ConfigPullPeriodSeconds
        {
            get { return configPullPeriodSeconds; }
            set { configPullPeriodSeconds = value; }
        }

        public int ConfigPullRandomOffsetSeconds
        {
            get { return configPullRandomOffsetSeconds; }
            set { configPullRandomOffsetSeconds = value; }
        }

        public int NoTargetConfigPullPeriodSeconds
        {
            get { return noTargetConfigPullPeriodSeconds; }
            set { noTargetConfigPullPeriodSeconds = value; }
        }

        public int InactiveAgentConfigPullPeriodSeconds
        {
            get { return inactiveAgentConfigPullPeriodSeconds; }
            set { inactiveAgentConfigPullPeriodSeconds = value; }
        }

        public int MaxConfigAgeSeconds
        {
            get { return maxConfigAgeSeconds; }
            set { maxConfigAgeSeconds = value; }
        }

        /// <summary>
        /// Unlike the collections these storage settings can be replaced, including with null,
        /// which would undo the non-null state the constructor sets up.
        /// </summary>
        public TwinStorageSettings ActivityQueueStorage
        {
            get { return activityQueueStorage; }
            set { activityQueueStorage = value; }
        }

        public TwinStorageSettings HealthLogStorage
        {
            get { return healthLogStorage; }
            set { healthLogStorage = value; }
        }

        public Collection<string> OmitReportLines
        {
            get { return omitReportLines; }
        }

        public Collection<string> OmitStoreLines
        {
            get { return omitStoreLines; }
        }

        public Collection<string> CustomRegistryKeyLines
        {
            get { return customRegistryKeyLines; }
        }

        public Collection<string> OmitCollectLines
        {
            get { return omitCollectLines; }
        }

        public Collection<string> OmitSitCollectLines
        {
            get { return omitSitCollectLines; }
        }

        public Collection<string> OmitErrorLines
        {
            get { return omitErrorLines; }
        }

        /// <summary>
        /// Exposed as the concrete List&lt;string&gt;, so callers get AddRange, Sort and other List
        /// members in addition to plain Add.
        /// </summary>
        public List<string> CompressionListLines
        {
            get { return compressionListLines; }
        }

        public long EtsLogRotationMaxBytes
        {
            get { return etsLogRotationMaxBytes; }
            set { etsLogRotationMaxBytes = value; }
        }

        public int EtsLogRemoveRetentionMinutes
        {
            get { return etsLogRemoveRetentionMinutes; }
            set { etsLogRemoveRetentionMinutes = value; }
        }

        public string UseDotNetToCollectEventLogs
        {
            get { return useDotNetToCollectEventLogs; }
            set { useDotNetToCollectEventLogs = value; }
        }

        public bool RemoveOldSnapshotAndEventLogs
        {
            get { return removeOldSnapshotAndEventLogs; }
            set { removeOldSnapshotAndEventLogs = value; }
        }

        public CpuLimitEngine CpuRateLimitEngine
        {
            get { return cpuRateLimitEngine; }
            set { cpuRateLimitEngine = value; }
        }

        public int CpuRate
        {
            get { return cpuRate; }
            set { cpuRate = value; }
        }

        public int FreeSpaceLowLimitMB
        {
            get { return freeSpaceLowLimitMB; }
            set { freeSpaceLowLimitMB = value; }
        }

        /// <summary>
        /// Unsigned, so negative trace levels cannot be stored; the default comes from the field
        /// initializer above.
        /// </summary>
        public uint AgentTraceLevel
        {
            get { return agentTraceLevel; }
            set { agentTraceLevel = value; }
        }

        public string AgentWatchdogPolicy
        {
            get { return agentWatchdogPolicy; }
            set { agentWatchdogPolicy = value; }
        }

        #region IConverter Members

        /// <summary>
        /// Lists the single source type this converter accepts, so a caller can check it before
        /// calling ConvertFrom.
        /// </summary>
        public ICollection<Type> CanConvertFrom()
        {
            return new Type[] { typeof(Version1.AgentPlanConfig) };
        }

        public object ConvertFrom(object agentPlanConfig)
        {
            // Null is rejected first, with Constants.Data as the parameter name on the exception.
            if (agentPlanConfig == null) {
                throw new ArgumentNullException(Constants.Data);
            } else if (agentPlanConfig.GetType() != typeof(Version1.AgentPlanConfig)) {
                throw new ArgumentOutOfRangeException(Funcs.Formatter(Constants.FormatIsNotSupported, agentPlanConfig.GetType()));
            }
            Version1.AgentPlanConfig source = (Version1.AgentPlanConfig)agentPlanConfig;

            // The initializer runs after the protected constructor, so the two storage objects it
            // created are immediately replaced by whatever the source holds, null included.
            // UseDotNetToCollectEventLogs, RemoveOldSnapshotAndEventLogs, AgentTraceLevel and
            // AgentWatchdogPolicy are not assigned, so they keep their field defaults.
            AgentPlanConfig result = new AgentPlanConfig
            {
                TransitionMode = source.TransitionMode,
                Active = source.Active,
                SitEnabled = source.SitEnabled,
                ConfigureAuditAuto = source.ConfigureAuditAuto,
                HostAddress = source.HostAddress,
                HostPort = source.HostPort,
                MonitoringPlanId = source.MonitoringPlanId,
                MonitoringPlanName = source.MonitoringPlanName,
                Config = source.Config,
                SoftwareProviderSettings = source.SoftwareProviderSettings,
                ServerDiscoverySlotCount = source.ServerDiscoverySlotCount,
                ServerProcessingSlotCount = source.ServerProcessingSlotCount,
                DataCollectionPeriodSeconds = source.DataCollectionPeriodSeconds,
                SitIntervalMinutes = source.SitIntervalMinutes,
                MaxTargerServerInactivityMinutes = source.MaxTargerServerInactivityMinutes,
                AuditAutoConfPeriodMinutes = source.AuditAutoConfPeriodMinutes,
                MaxLogonTokenLifeTimeSeconds = source.MaxLogonTokenLifeTimeSeconds,
                MpRepopulationIntervalSeconds = source.MpRepopulationIntervalSeconds,
                ConfigPullPeriodSeconds = source.ConfigPullPeriodSeconds,
                ConfigPullRandomOffsetSeconds = source.ConfigPullRandomOffsetSeconds,
                NoTargetConfigPullPeriodSeconds = source.NoTargetConfigPullPeriodSeconds,
                InactiveAgentConfigPullPeriodSeconds = source.InactiveAgentConfigPullPeriodSeconds,
                MaxConfigAgeSeconds = source.MaxConfigAgeSeconds,
                ActivityQueueStorage = source.ActivityQueueStorage,
                HealthLogStorage = source.HealthLogStorage,
                EtsLogRotationMaxBytes = source.EtsLogRotationMaxBytes,
                EtsLogRemoveRetentionMinutes = source.EtsLogRemoveRetentionMinutes,
                CpuRateLimitEngine = source.CpuRateLimitEngine,
                CpuRate = source.CpuRate,
                FreeSpaceLowLimitMB = source.FreeSpaceLowLimitMB,
            };

            // The collection properties have no setters, so every entry is added one at a time.
            // Because the target set ignores case, source aliases "Srv1" and "SRV1" become a
            // single entry holding whichever comes first in the source's enumeration order.
            foreach (string alias in source.AgentAliases) {
                result.AgentAliases.Add(alias);
            }

            // Each version 1 item is passed through ConfigHelper.Convert to get a version 2
            // MonitoringPlanItem, and the returned object is added as is, keeping the source
            // order.
            bool recognized;
            foreach (Version1.MonitoringPlanItem item in source.ItemList) {
                result.ItemList.Add(ConfigHelper.Convert<MonitoringPlanItem>(item, out recognized));
            }

            // Each line list is copied entry by entry into the matching get-only collection,
            // keeping order and duplicates; for example, a source OmitReportLines of ["a", "a",
            // "b"] becomes the same three entries here.
            foreach (string line in source.OmitReportLines) {
                result.OmitReportLines.Add(line);
            }
            foreach (string line in source.OmitStoreLines) {
                result.OmitStoreLines.Add(line);
            }
            foreach (string line in source.CustomRegistryKeyLines) {
                result.CustomRegistryKeyLines.Add(line);
            }
            foreach (string line in source.OmitCollectLines) {
                result.OmitCollectLines.Add(line);
            }
            foreach (string line in source.OmitSitCollectLines) {
                result.OmitSitCollectLines.Add(line);
            }
            foreach (string line in source.OmitErrorLines) {
                result.OmitErrorLines.Add(line);
            }
            // CompressionListLines is a List on this side, so its whole content is appended in one
            // call; this assumes the source list is not null.
            result.CompressionListLines.AddRange(source.CompressionListLines);

            // Returned as object to match the IConverter signature; callers cast it back to the
            // version 2 AgentPlanConfig.
            return result;
        }
        #endregion
    }
}
