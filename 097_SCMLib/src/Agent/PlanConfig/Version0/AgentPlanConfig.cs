/*
 * Holds the serializable settings an agent runs a monitoring plan with: identity, timing and pull
 * intervals, worker counts, storage settings and line lists for the driver, plus the plan's items.
 * AgentPlanConfig creates both storage settings objects in its parameterless constructor, and the
 * public constructor chains to it before setting the plan id and activating the plan. Each
 * MonitoringPlanItem keeps its target only as an XML string; the ItemTarget property converts that
 * string to and from an object through one serializer shared by all items.
 */
namespace SCMLib.Agent.PlanConfig.Version0
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    [Serializable]
    public class AgentPlanConfig
    {
        #region Constructors

        /// <summary>
        /// Runs before the public constructor's body, so both storage settings exist whichever
        /// constructor is used.
        /// </summary>
        protected AgentPlanConfig()
        {
            this.ActivityQueueStorage = new TaskInfo.Version3.TwinStorageSettings();
            this.HealthLogStorage = new TaskInfo.Version3.TwinStorageSettings();
        }

        /// <summary>
        /// Sets the plan id and turns Active on, which otherwise stays false.
        /// </summary>
        public AgentPlanConfig(string mpId)
            : this()
        {
            this.MonitoringPlanId = mpId;
            this.Active = true;
        } 
        #endregion

        #region Properties
        public bool Active { get; set; } = false;

        public string HostAddress { get; set; }

        public int HostPort { get; set; }

        public string MonitoringPlanId { get; set; } 

        public string MonitoringPlanName { get; set; }

        /// <summary>
        /// Get-only, so the list cannot be swapped out; callers and deserialization can only add to
        /// the instance created here.
        /// </summary>
        public Collection<string> AgentServerNameList { get; } = new Collection<string>();

        public TaskInfo.Version3.Configuration Config { get; set; }

        public bool ConfigureAuditAuto { get; set; } = false;

        public int DataCollectionPeriodSeconds { get; set; }

        public Collection<MonitoringPlanItem> ItemList { get; } = new Collection<MonitoringPlanItem>();

        public bool SitEnabled { get; set; } = false;

        public int SitIntervalMinutes { get; set; }

        public int MaxTargerServerInactivityMinutes { get; set; }

        public int AuditAutoConfPeriodMinutes { get; set; }

        public int MaxLogonTokenLifeTimeSeconds { get; set; }

        public int MpRepopulationIntervalSeconds { get; set; }

        public int ServerDiscoverySlotCount { get; set; }

        public int ServerProcessingSlotCount { get; set; }

        public int ConfigPullPeriodSeconds { get; set; }

        public int ConfigPullRandomOffsetSeconds { get; set; } = 0;
        
        public int NoTargetConfigPullPeriodSeconds { get; set; }

        public int InactiveAgentConfigPullPeriodSeconds { get; set; }

        public int MaxConfigAgeSeconds { get; set; }


        public int NpServerPipeCount { get; set; }

        public int NpServerThreadCount { get; set; }

        /// <summary>
        /// Gets/sets software provider settings which will be used by an agent.
        /// </summary>
        public TaskInfo.Version3.SoftwareProviderSettings SoftwareProviderSettings { get; set; } = null;

        /// <summary>
        /// The null initializer runs before any constructor body, so after construction this and
        /// HealthLogStorage hold fresh instances; they become null only if set so later.
        /// </summary>
        public TaskInfo.Version3.TwinStorageSettings ActivityQueueStorage { get; set; } = null;

        public TaskInfo.Version3.TwinStorageSettings HealthLogStorage { get; set; } = null;
        #endregion

        #region Plan representation in driver 

        public Collection<string> OmitReportLines { get; } = new Collection<string>();

        public Collection<string> OmitStoreLines { get; } = new Collection<string>();

        public Collection<string> CustomRegistryKeyLines { get; } = new Collection<string>();

        public Collection<string> OmitCollectLines { get; } = new Collection<string>();

        public Collection<string> OmitSitCollectLines { get; } = new Collection<string>();

        public List<string> CompressionListLines { get; } = new List<string>();

        public Collection<string> OmitErrorLines { get; } = new Collection<string>();

        public TransitionMode TransitionMode { get; set; }

        public int CpuRate { get; set; }
        public Throttling.CpuLimitEngine CpuRateLimitEngine { get; set; }

        public int FreeSpaceLowLimitMB { get; set; } = 0;

        public long EtsLogRotationMaxBytes { get; set; }

        public int EtsLogRemoveRetentionMinutes { get; set; }

        #endregion
    }

    [Serializable]
    public class MonitoringPlanItem
    {
        #region Static
        /// <summary>
        /// Built once and reused by every get and set of ItemTarget instead of creating a new
        /// serializer per call.
        /// </summary>
        static XmlSerializer discoSharedItemSerializer = new XmlSerializer(typeof(sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject));
        #endregion
        #region Properties

        /// <summary>
        /// Excluded from XML output, so the target is written only through ItemTargetString. Each
        /// get parses the string again, and changing the returned object leaves the string as it
        /// was until it is assigned back through the setter.
        /// </summary>
        [XmlIgnore]
        public sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject ItemTarget
        {
            get
            {
                return XmlHelper.XmlDeserialize<sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject>(this.ItemTargetString, discoSharedItemSerializer);
            }
            set
            {
                this.ItemTargetString = XmlHelper.XmlSerialize(value, discoSharedItemSerializer);
            }
        }

        
        /// <summary>
        /// The stored form of the target; ItemTarget reads it and writes it.
        /// </summary>
        public string ItemTargetString { get; set; }

        
        public string ItemDisplayName { get; set; }

        
        public string ItemDisplayType { get; set; }

        
        public string ItemId { get; set; }

        
        public string UserName { get; set; }

        
        public string UserPassword { get; set; } 
        #endregion
    }
}
