using SCMLib.TaskInfo.Version3;
using SCMLib.ConfServer.TreeTranslator;
namespace SCMLib.ConfServer {
	/// <summary>
	/// This object holds all configuration element for
	/// Ellavan Windows Server Agent.
	/// </summary>
	/// <remarks>Each configuration member has default value
	/// stored in the field. So if configuration is read from
	/// blank or wrongly formed source the defaults are used.
	/// </remarks>
	class WsaConfig
	{
		//the field backs the AgentCpuRate property
		int _agentCpuRate = 50;
		//the field backs the AgentCpuRateLimitEngine property
		int _agentCpuRateLimitEngine;
		//the field backs the EtsLogRotationMaxBytes property
		long _etsLogRotationMaxBytes = 1073741824; //~ 1 Gigabyte
		//the field backs the EtsLogRemoveRetentionMinutes property
		int _etsLogRemoveRetentionMinutes = 3000;
		//the field backs the DataCollectionPeriodSeconds property
		int _dataCollectionPeriodSeconds = 900;
		//the field backs the MaxAgentInactivityMinutes property
		int _maxAgentInactivityMinutes = 720;
		//the field backs the MaxTargetServerInactivityMinutes property
		int _maxTargetServerInactivityMinutes = 720;

		/// <summary>
		/// Default 45 minutes, below the 60-minute auto-configuration period and the 120-minute log
		/// collecting timeout.
		/// </summary>
		int _forcedDataCollectionAgentTimeLimitMinutes = 45;
		//the field backs the AuditAutoConfPeriodMinutes property
		int _auditAutoConfPeriodMinutes = 60;
		//the field backs the MaxLogonTokenLifeTimeSeconds property
		int _maxLogonTokenLifeTimeSeconds = 1800;
		//the field backs the AgentFineTuning property
		AgentFineTuningType _agentFineTuning =
			new AgentFineTuningType();
		//the field backs the AuditedSitPlaces property
		AuditedPlacesType _auditedSitPlaces = new AuditedPlacesType();
		//the field backs the StateInTimeReporting property
		StateInTimeReportingType _stateInTimeReporting =
			new StateInTimeReportingType();
		//the field backs the EnableActivitySummary property
		bool _enableActivitySummary = true;
		//the field backs the CollectEventLogsFineTuning property
		string _collectEventLogsFineTuning =
			af.xh(-1183014145);
		//the field backs the LogCollectingTimeoutMinutes property
		int _logCollectingTimeoutMinutes = 120;
		/// <summary>
		/// Defaults to true, so old snapshots and event logs are removed unless the stored
		/// configuration turns this off.
		/// </summary>
		bool _removeOldSnapshotAndEventLogs = true;
		/// <summary>
		/// Has no initializer, so it stays null unless a stored configuration supplies it. Preserve
		/// keeps null when the member is missing.
		/// </summary>
		TwinStorageSettingsType _activityQueueStorage;
		/// <summary>
		/// Stays null unless supplied, like _activityQueueStorage.
		/// </summary>
		TwinStorageSettingsType _activitySummaryStorage;
		//the constructor
		public WsaConfig()
		{
            // Only these six audited places start enabled, so a default configuration leaves
            // AuditPolicies, DHCPConfiguration, DNSConfiguration, DNSResource, Hardware and
            // RemovableStorage off. These defaults are set here and not in AuditedPlacesType, so
            // any AuditedPlacesType built elsewhere, including one assigned through
            // AuditedSitPlaces, starts with every place off.
            _auditedSitPlaces.General = true;
            _auditedSitPlaces.Software = true;
            _auditedSitPlaces.Services = true;
            _auditedSitPlaces.LUG = true;
            _auditedSitPlaces.FileShares = true;
            _auditedSitPlaces.ScheduledTasks = true;
        }

		/// <summary>
		/// Preserve keeps the current field value when the stored configuration lacks this member.
		/// A missing setting therefore keeps the default written in its field initializer, and this
		/// holds for every member below marked the same way.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int AgentCpuRate
		{
			get
			{
				return _agentCpuRate;
			} // get
			set
			{
				_agentCpuRate = value;
			} // set
		} // AgentCpuRate

		//decides wether to restrict activity engine's CPU usage.
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int AgentCpuRateLimitEngine
		{
			get
			{
				return _agentCpuRateLimitEngine;
			} // get
			set
			{
				_agentCpuRateLimitEngine = value;
			} // set
		} // AgentCpuRateLimitEngine

		/// <summary>
		/// Default 1073741824 bytes is 2^30, exactly 1 GiB. The long type allows limits above the
		/// int maximum of about 2 GiB.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public long EtsLogRotationMaxBytes
		{
			get
			{
				return _etsLogRotationMaxBytes;
			} // get
			set
			{
				_etsLogRotationMaxBytes = value;
            } // set
		} // EtsLogRotationMaxBytes

        /// <summary>
        /// Default 3000 minutes is 50 hours.
        /// </summary>
        [TranslateMember(MissingRead =
            TranslateMember.OnMissingRead.Preserve)]
        public int EtsLogRemoveRetentionMinutes
        {
            get
            {
                return _etsLogRemoveRetentionMinutes;
            } // get
            set
            {
                _etsLogRemoveRetentionMinutes = value;
            } // set
        } // EtsLogRemoveRetentionMinutes

        /// <summary>
        /// Default 900 seconds is 15 minutes.
        /// </summary>
        [TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int DataCollectionPeriodSeconds
		{
			get
			{
				return _dataCollectionPeriodSeconds;
			} // get
			set
			{
				_dataCollectionPeriodSeconds = value;
			} // set
		} // DataCollectionPeriodSeconds

		/// <summary>
		/// Default 720 minutes is 12 hours, the same as MaxTargetServerInactivityMinutes.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int MaxAgentInactivityMinutes
		{
			get
			{
				return _maxAgentInactivityMinutes;
			} // get
			set
			{
				_maxAgentInactivityMinutes = value;
			} // set
		} // MaxAgentInactivityMinutes

		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int MaxTargetServerInactivityMinutes
		{
			get
			{
				return _maxTargetServerInactivityMinutes;
			} // get
			set
			{
				_maxTargetServerInactivityMinutes = value;
			} // set
		} // MaxTargetServerInactivityMinutes

		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int ForcedDataCollectionAgentTimeLimitMinutes
		{
			get
			{
				return _forcedDataCollectionAgentTimeLimitMinutes;
			} // get
			set
			{
				_forcedDataCollectionAgentTimeLimitMinutes = value;
			} // set
		} // ForcedDataCollectionAgentTimeLimitMinutes

		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int AuditAutoConfPeriodMinutes
		{
			get
			{
				return _auditAutoConfPeriodMinutes;
			} // get
			set
			{
				_auditAutoConfPeriodMinutes = value;
			} // set
		} // AuditAutoConfPeriodMinutes

		/// <summary>
		/// Default 1800 seconds is 30 minutes.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int MaxLogonTokenLifeTimeSeconds
		{
			get
			{
				return _maxLogonTokenLifeTimeSeconds;
			} // get
			set
			{
				_maxLogonTokenLifeTimeSeconds = value;
			} // set
		} // MaxLogonTokenLifeTimeSeconds

		/// <summary>
		/// The getter hands out the live instance, so callers that change its members change this
		/// configuration. A newly constructed AgentFineTuningType carries only its own field
		/// defaults.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public AgentFineTuningType AgentFineTuning
		{
			get
			{
				return _agentFineTuning;
			} // get
			set
			{
				_agentFineTuning = value;
			} // set
		} // AgentFineTuning

		/// <summary>
		/// The getter returns the live instance, so a caller that changes its flags changes this
		/// configuration. Assigning a new instance drops the six defaults set in the constructor.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public AuditedPlacesType AuditedSitPlaces
		{
			get
			{
				return _auditedSitPlaces;
			} // get
			set
			{
				_auditedSitPlaces = value;
			} // set
		} // AuditedSitPlaces

		//decides wether to perform reporting on state-in-time
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public StateInTimeReportingType StateInTimeReporting
		{
			get
			{
				return _stateInTimeReporting;
			} // get
			set
			{
				_stateInTimeReporting = value;
			} // set
		} // StateInTimeReporting

		//decides wether to perform collection of activity summary
		// - just record events or not
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public bool EnableActivitySummary
		{
			get
			{
				return _enableActivitySummary;
			} // get
			set
			{
				_enableActivitySummary = value;
			} // set
		} // EnableActivitySummary

		/// <summary>
		/// Format is LogName;MinimumsToCollect;DaysForPriorityCollecting.
		/// Items are divided by '/'. Special log name '*' is
		/// the default. It is applied for each log
		/// that coresponding item is absent for.
		/// Absence/presence of '/' divider is important!
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public string CollectEventLogsFineTuning
		{
			get
			{
				return _collectEventLogsFineTuning;
			} // get
			set
			{
				_collectEventLogsFineTuning = value;
			} // set
		} // CollectEventLogsFineTuning

		/// <summary>
		/// Default 120 minutes is 2 hours.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public int LogCollectingTimeoutMinutes
		{
			get
			{
				return _logCollectingTimeoutMinutes;
			} // get
			set
			{
				_logCollectingTimeoutMinutes = value;
			} // set
		} // LogCollectingTimeoutMinutes

		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public bool RemoveOldSnapshotAndEventLogs
		{
			get
			{
				return _removeOldSnapshotAndEventLogs;
			} // get
			set
			{
				_removeOldSnapshotAndEventLogs = value;
			} // set
		} // RemoveOldSnapshotAndEventLogs

		/// <summary>
		/// Separate from AgentFineTuning.ActivityQueueStorage; the two fields are never linked, so
		/// setting one leaves the other unchanged.
		/// </summary>
		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public TwinStorageSettingsType ActivityQueueStorage
		{
			get
			{
				return _activityQueueStorage;
			} // get
			set
			{
				_activityQueueStorage = value;
			} // set
		} // ActivityQueueStorage

		[TranslateMember(MissingRead =
			TranslateMember.OnMissingRead.Preserve)]
		public TwinStorageSettingsType ActivitySummaryStorage
		{
			get
			{
				return _activitySummaryStorage;
			} // get
			set
			{
				_activitySummaryStorage = value;
			} // set
		} // ActivitySummaryStorage

		//container for Agent fine-tuning settings
		internal class AgentFineTuningType
		{
			/// <summary>
			/// Has no initializer, so it is null by default.
			/// </summary>
			string _naHostName;
			//the field backs the ServerDiscoverySlotCount property
			int _serverDiscoverySlotCount = 32;
			//the field backs the ServerProcessingSlotCount property
			int _serverProcessingSlotCount = 20;
			//the field backs the ConfigPullPeriodSeconds property
			int _configPullPeriodSeconds = 480;
			//the field backs the ConfigPullRandomOffsetSeconds property
			int _configPullRandomOffsetSeconds = 240;
			//the field backs the NoTargetsConfigPullPeriodSeconds property
			int _noTargetsConfigPullPeriodSeconds = 86400;
			//the field backs the InactiveAgentConfigPullPeriodSeconds property
			int _inactiveAgentConfigPullPeriodSeconds = 86400;
			//the field backs the MaxConfigAgeSeconds property
			int _maxConfigAgeSeconds = 259200;
			//the field backs the MpRepopulationIntervalSeconds property
			int _mpRepopulationIntervalSeconds = 60;
			// Trace event level setup
			uint _agentTraceLevel = 25;
			//the field backs the AgentWatchdogPolicy property
			string _agentWatchdogPolicy =
				string.Format(af.xh(-1183020432),
				168);
			//the field backs the ActivityQueueStorage property
			TwinStorageSettingsType _activityQueueStorage;
			//the field backs the HealthLogStorage property
			TwinStorageSettingsType _healthLogStorage;

			//the contructor
			public AgentFineTuningType()
			{
			} // AgentFineTuningType.AgentFineTuningType

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public string NaHostName
			{
				get
				{
					return _naHostName;
				} // get
				set
				{
					_naHostName = value;
				} // set
			} // NaHostName

			/// <summary>
			/// Default 32, larger than the default ServerProcessingSlotCount of 20.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int ServerDiscoverySlotCount
			{
				get
				{
					return _serverDiscoverySlotCount;
				} // get
				set
				{
					_serverDiscoverySlotCount = value;
				} // set
			} // ServerDiscoverySlotCount

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int ServerProcessingSlotCount
			{
				get
				{
					return _serverProcessingSlotCount;
				} // get
				set
				{
					_serverProcessingSlotCount = value;
				} // set
			} // ServerProcessingSlotCount

			/// <summary>
			/// Default 480 seconds is 8 minutes.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int ConfigPullPeriodSeconds
			{
				get
				{
					return _configPullPeriodSeconds;
				} // get
				set
				{
					_configPullPeriodSeconds = value;
				} // set
			} // ConfigPullPeriodSeconds

			/// <summary>
			/// Default 240 seconds is half of the 480-second ConfigPullPeriodSeconds default.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int ConfigPullRandomOffsetSeconds
			{
				get
				{
					return _configPullRandomOffsetSeconds;
				} // get
				set
				{
					_configPullRandomOffsetSeconds = value;
				} // set
			} // ConfigPullRandomOffsetSeconds

			/// <summary>
			/// Default 86400 seconds is one day, the same as InactiveAgentConfigPullPeriodSeconds.
			/// That is 180 times the normal 480-second pull period.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int NoTargetsConfigPullPeriodSeconds
			{
				get
				{
					return _noTargetsConfigPullPeriodSeconds;
				} // get
				set
				{
					_noTargetsConfigPullPeriodSeconds = value;
				} // set
			} // NoTargetsConfigPullPeriodSeconds

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int InactiveAgentConfigPullPeriodSeconds
			{
				get
				{
					return _inactiveAgentConfigPullPeriodSeconds;
				} // get
				set
				{
					_inactiveAgentConfigPullPeriodSeconds = value;
				} // set
			} // InactiveAgentConfigPullPeriodSeconds

			/// <summary>
			/// Default 259200 seconds is three days, that is 3 × 86400.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int MaxConfigAgeSeconds
			{
				get
				{
					return _maxConfigAgeSeconds;
				} // get
				set
				{
					_maxConfigAgeSeconds = value;
				} // set
			} // MaxConfigAgeSeconds

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int MpRepopulationIntervalSeconds
			{
				get
				{
					return _mpRepopulationIntervalSeconds;
				} // get
				set
				{
					_mpRepopulationIntervalSeconds = value;
				} // set
			} // MpRepopulationIntervalSeconds

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public uint AgentTraceLevel
			{
				get
				{
					return _agentTraceLevel;
				} // get
				set
				{
					_agentTraceLevel = value;
				} // set
			} // AgentTraceLevel

			/// <summary>
			/// The default is built once, when the object is constructed, by formatting 168 into
			/// the format string from af.xh. A stored value replaces the whole string.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public string AgentWatchdogPolicy
			{
				get
				{
					return _agentWatchdogPolicy;
				} // get
				set
				{
					_agentWatchdogPolicy = value;
				} // set
			} // AgentWatchdogPolicy

			/// <summary>
			/// Independent of the top-level WsaConfig.ActivityQueueStorage. It is null unless a
			/// stored configuration supplies it.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public TwinStorageSettingsType ActivityQueueStorage
			{
				get
				{
					return _activityQueueStorage;
				} // get
				set
				{
					_activityQueueStorage = value;
				} // set
			} // ActivityQueueStorage

			/// <summary>
			/// Null unless a stored configuration supplies it.
			/// </summary>
			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public TwinStorageSettingsType HealthLogStorage
			{
				get
				{
					return _healthLogStorage;
				} // get
				set
				{
					_healthLogStorage = value;
				} // set
			} // HealthLogStorage
		} // AgentFineTuningType

		//container for audited places settings
		internal class AuditedPlacesType
		{
			//the field backs the AuditPolicies property
			bool _auditPolicies;
			//the field backs the DHCPConfiguration property
			bool _dhcpConfiguration;
			//the field backs the DNSConfiguration property
			bool _dnsConfiguration;
			//the field backs the DNSResource property
			bool _dnsResource;
			//the field backs the FileShares property
			bool _fileShares;
			//the field backs the General property
			bool _general;
			//the field backs the Hardware property
			bool _hardware;
			//the field backs the LUG property
			bool _lug;
			//the field backs the RemovableStorage property
			bool _removableStorage;
			//the field backs the ScheduledTasks property
			bool _scheduledTasks;
			//the field backs the Services property
			bool _services;
			//the field backs the Software property
			bool _software;

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool AuditPolicies
			{
				get
				{
					return _auditPolicies;
				} // get
				set
				{
					_auditPolicies = value;
				} // set
			} // AuditPolicies

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool DHCPConfiguration
			{
				get
				{
					return _dhcpConfiguration;
				} // get
				set
				{
					_dhcpConfiguration = value;
				} // set
			} // DHCPConfiguration

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool DNSConfiguration
			{
				get
				{
					return _dnsConfiguration;
				} // get
				set
				{
					_dnsConfiguration = value;
				} // set
			} // DNSConfiguration

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool DNSResource
			{
				get
				{
					return _dnsResource;
				} // get
				set
				{
					_dnsResource = value;
				} // set
			} // DNSResource

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool FileShares
			{
				get
				{
					return _fileShares;
				} // get
				set
				{
					_fileShares = value;
				} // set
			} // FileShares

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool General
			{
				get
				{
					return _general;
				} // get
				set
				{
					_general = value;
				} // set
			} // General

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool Hardware
			{
				get
				{
					return _hardware;
				} // get
				set
				{
					_hardware = value;
				} // set
			} // Hardware

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool LUG
			{
				get
				{
					return _lug;
				} // get
				set
				{
					_lug = value;
				} // set
			} // LUG

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool RemovableStorage
			{
				get
				{
					return _removableStorage;
				} // get
				set
				{
					_removableStorage = value;
				} // set
			} // RemovableStorage

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool ScheduledTasks
			{
				get
				{
					return _scheduledTasks;
				} // get
				set
				{
					_scheduledTasks = value;
				} // set
			} // ScheduledTasks

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool Services
			{
				get
				{
					return _services;
				} // get
				set
				{
					_services = value;
				} // set
			} // Services

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public bool Software
			{
				get
				{
					return _software;
				} // get
				set
				{
					_software = value;
				} // set
			} // Software

			/// <summary>
			/// Recomputed on every read, so it always reflects the current place flags; nothing is
			/// cached.
			/// </summary>
			internal AuditType ConfAuditType
			{
				get
				{
					return GetWsaAuditType();
				} // get
			} // ConfAuditType

			/// <summary>
			/// Adds the matching ReportFlags bit for each enabled place and returns the
			/// combination. The order of the checks does not matter because OR is commutative and
			/// each bit is added at most once. With every place off, the default AuditType value is
			/// returned unchanged. With the constructor defaults, the result holds the General,
			/// Software, Services, LUG, FileShares and ScheduledTasks bits.
			/// </summary>
			AuditType GetWsaAuditType()
			{
				AuditType wsaAudit = new AuditType();

				// Each ReportFlags value is cast straight to AuditType, so the bits are carried
				// over as they are.
				if (AuditPolicies)
					wsaAudit |= (AuditType)ReportFlags.AuditPolicies;

				if (DHCPConfiguration)
					wsaAudit |= (AuditType)ReportFlags.DHCPConfiguration;

				if (DNSConfiguration)
					wsaAudit |= (AuditType)ReportFlags.DNSConfiguration;

				if (DNSResource)
					wsaAudit |= (AuditType)ReportFlags.DNSResource;

				if (FileShares)
					wsaAudit |= (AuditType)ReportFlags.FileShares;

				if (General)
					wsaAudit |= (AuditType)ReportFlags.General;

				if (Hardware)
					wsaAudit |= (AuditType)ReportFlags.Hardware;

				if (LUG)
					wsaAudit |= (AuditType)ReportFlags.LUG;

				if (RemovableStorage)
					wsaAudit |= (AuditType)ReportFlags.RemovableStorage;

				if (ScheduledTasks)
					wsaAudit |= (AuditType)ReportFlags.ScheduledTasks;

				if (Services)
					wsaAudit |= (AuditType)ReportFlags.Services;

				if (Software)
					wsaAudit |= (AuditType)ReportFlags.Software;

				return wsaAudit;
			} // GetWsaAuditType
		} // AuditedPlacesType

		/// <summary>
		/// The reporting container has one setting. Its default of 240 minutes is 4 hours, which is
		/// 16 periods of the 900-second DataCollectionPeriodSeconds default.
		/// </summary>
		internal class StateInTimeReportingType
		{
			//the field backs the SnapshotCollectionPeriodMinutes property
			int _snapshotCollectionPeriodMinutes = 240;

			public StateInTimeReportingType()
			{
			} // StateInTimeReportingType.StateInTimeReportingType

			[TranslateMember(MissingRead =
				TranslateMember.OnMissingRead.Preserve)]
			public int SnapshotCollectionPeriodMinutes
			{
				get
				{
					return _snapshotCollectionPeriodMinutes;
				} // get
				set
				{
					_snapshotCollectionPeriodMinutes = value;
				} // set
			} // SnapshotCollectionPeriodMinutes
		} // StateInTimeReportingType
	} // WsaConfig
} // SCMLib.ConfServer
