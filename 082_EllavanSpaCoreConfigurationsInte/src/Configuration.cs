/*
 * Holds the farm-wide settings as a mutable set of flags, a port, counts and time periods, plus
 * four sub-configurations and an account. The sub-objects are created in the constructors and
 * exposed only through getters, so callers edit them in place and never replace them. The URL
 * constructor starts from fixed defaults. The copy constructor copies each scalar setting and
 * builds new sub-objects through their own copy constructors. No property checks its value, so
 * ranges and units are left to callers.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
	public class Configuration
	{
		private static readonly Version CONFIGURATIONVERSION = new Version(1, 0);
		/// <summary>
		/// Applied as MaxThreadsForSites by the URL constructor; the copy constructor takes the
		/// source's value instead.
		/// </summary>
		private static readonly uint DefaultMaxThreadsForSites = 15;
		/// <summary>
		/// Thirty minutes; it replaces the zero ConfigurationTimePeriod set earlier in the URL
		/// constructor.
		/// </summary>
		private static readonly TimeSpan DefaultConfigurationTimePeriod = TimeSpan.FromMinutes(30);

		/// <summary>
		/// Backing field of AutomaticAuditConfiguration.
		/// </summary>
		private bool _agenabled;
		private bool _enabled;
		private int _eventServicePort;
		private bool _collectGroupMemberships;
		private bool _collectWorkstation;
		private uint _eventsPerRequestCount;
		private bool _auditSecurityEvents;
		private bool _auditContentEvents;
		private bool _collectSnapshot;
		private bool _resolveMacAddress;
		private uint _maxThreadsForSites;
		private bool _auditAllFarm;
		private bool _auditViewAllFarm;
		private string _caUrl;
		private TimeSpan _synchrPeriod;
		private TimeSpan _configPeriod;
		private bool _asyncSetAudit;
		private int _asyncSetAuditTimeout;
		private bool _dailyForceUpdate;
		private TimeSpan _delayTimePeriod;
		private int _defaultSiteColllectionLogRetention;
		private TimeSpan _syncTaskWaitTimeout;
		private TimeSpan _startDailyTaskTime;
		private int _updateAuditConfigPeriod;
		private int _saveCachePeriod;

		/// <summary>
		/// These four are readonly and assigned only in the constructors, so each getter returns
		/// the same instance for the life of this object, and changes go through that instance.
		/// </summary>
		private readonly DeployConfiguration deployConfiguration;
		private readonly ReportConfiguration reportConfiguration;
		private readonly AuditConfiguration auditConfiguration;
		private readonly RetentionConfiguration retentionConfiguration;

		/// <summary>
		/// Not readonly, but written only through SetAccount, which only the constructors call;
		/// Account exposes no setter.
		/// </summary>
		private Account account;

		/// <summary>
		/// Sets zero time periods first, creates empty sub-objects and a new Account, then applies
		/// the defaults; ConfigurationTimePeriod ends as 30 minutes because the later assignment
		/// wins. Settings not named here keep their type defaults, for example Enabled false,
		/// EventServicePort 0 and StartDailyTaskTime zero.
		/// </summary>
		public Configuration(string centralAdministrationUrl)
		{
			CentralAdministrationUrl = centralAdministrationUrl;
			SynchronizeTimePeriod = new TimeSpan();
			ConfigurationTimePeriod = new TimeSpan();
			DelayTimePeriod = new TimeSpan();
			SynchronizationTaskWaitTimeout = new TimeSpan();

			deployConfiguration = new DeployConfiguration();
			reportConfiguration = new ReportConfiguration();
			auditConfiguration = new AuditConfiguration();
			retentionConfiguration = new RetentionConfiguration();
			SetAccount(new Account());

			MaxThreadsForSites = DefaultMaxThreadsForSites;
			ConfigurationTimePeriod = DefaultConfigurationTimePeriod;
			CollectSnapshot = true;
			AuditViewAllFarm = false;
			AsyncSetAudit = false;
			// 60 * 60 * 1000 = 3,600,000, which is one hour if the value is read as milliseconds.
			AsyncSetAuditTimeout = 60 * 60 * 1000;
			DailyForceUpdate = true;
			// Both periods start at 1; this class does not fix their unit.
			UpdateAuditConfigPeriod = 1;
			SaveCachePeriod = 1;
		}

		/// <summary>
		/// Throws ArgumentNullException for a null source and copies all 25 scalar settings by
		/// value. It then gives this object new DeployConfiguration, ReportConfiguration,
		/// AuditConfiguration, RetentionConfiguration and Account instances built from the
		/// source's, so the copy never holds the source's sub-object references. The
		/// AuditConfiguration copy still shares its CustomAuditItem objects with the source.
		/// </summary>
		public Configuration(Configuration other)
		{
			if (other == null) throw new ArgumentNullException("other");

			AutomaticAuditConfiguration = other.AutomaticAuditConfiguration;
			Enabled = other.Enabled;
			EventServicePort = other.EventServicePort;
			CollectGroupMemberships = other.CollectGroupMemberships;
			CollectWorkstation = other.CollectWorkstation;
			EventsPerRequestCount = other.EventsPerRequestCount;
			SynchronizeTimePeriod = other.SynchronizeTimePeriod;
			ConfigurationTimePeriod = other.ConfigurationTimePeriod;
			DelayTimePeriod = other.DelayTimePeriod;
			AuditContentEvents = other.AuditContentEvents;
			AuditSecurityEvents = other.AuditSecurityEvents;
			CollectSnapshot = other.CollectSnapshot;
			DefaultSiteCollectionLogRetention = other.DefaultSiteCollectionLogRetention;
			CentralAdministrationUrl = other.CentralAdministrationUrl;
			AuditAllFarm = other.AuditAllFarm;
			AuditViewAllFarm = other.AuditViewAllFarm;
			SynchronizationTaskWaitTimeout = other.SynchronizationTaskWaitTimeout;
			AsyncSetAudit = other.AsyncSetAudit;
			AsyncSetAuditTimeout = other.AsyncSetAuditTimeout;
			DailyForceUpdate = other.DailyForceUpdate;
			ResolveMacAddress = other.ResolveMacAddress;
			MaxThreadsForSites = other.MaxThreadsForSites;
			StartDailyTaskTime = other.StartDailyTaskTime;

			deployConfiguration = new DeployConfiguration(other.DeployConfiguration);
			reportConfiguration = new ReportConfiguration(other.ReportConfiguration);
			auditConfiguration = new AuditConfiguration(other.AuditConfiguration);
			retentionConfiguration = new RetentionConfiguration(other.RetentionConfiguration);
			SetAccount(new Account(other.Account));

			UpdateAuditConfigPeriod = other.UpdateAuditConfigPeriod;
			SaveCachePeriod = other.SaveCachePeriod;
		}

		#region Methods

		/// <summary>
		/// Called only from the constructors, after the other sub-objects are created; it is the
		/// one place the account field is written.
		/// </summary>
		private void SetAccount(Account account)
		{
			this.account = account;
		}

		#endregion

		#region Properties

		public bool AutomaticAuditConfiguration
		{
			get { return _agenabled; }
			set { _agenabled = value; }
		}

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public int EventServicePort
		{
			get { return _eventServicePort; }
			set { _eventServicePort = value; }
		}

		public bool CollectGroupMemberships
		{
			get { return _collectGroupMemberships; }
			set { _collectGroupMemberships = value; }
		}

		public bool CollectWorkstation
		{
			get { return _collectWorkstation; }
			set { _collectWorkstation = value; }
		}

		public uint EventsPerRequestCount
		{
			get { return _eventsPerRequestCount; }
			set { _eventsPerRequestCount = value; }
		}

		public bool AuditSecurityEvents
		{
			get { return _auditSecurityEvents; }
			set { _auditSecurityEvents = value; }
		}

		public bool AuditContentEvents
		{
			get { return _auditContentEvents; }
			set { _auditContentEvents = value; }
		}

		public bool CollectSnapshot
		{
			get { return _collectSnapshot; }
			set { _collectSnapshot = value; }
		}

		public bool AuditAllFarm
		{
			get { return _auditAllFarm; }
			set { _auditAllFarm = value; }
		}

		public bool AuditViewAllFarm
		{
			get { return _auditViewAllFarm; }
			set { _auditViewAllFarm = value; }
		}

		/// <summary>
		/// Taken from the constructor argument as is; null or an empty string is accepted.
		/// </summary>
		public string CentralAdministrationUrl
		{
			get { return _caUrl; }
			set { _caUrl = value; }
		}

		public bool ResolveMacAddress
		{
			get { return _resolveMacAddress; }
			set { _resolveMacAddress = value; }
		}

		public uint MaxThreadsForSites
		{
			get { return _maxThreadsForSites; }
			set { _maxThreadsForSites = value; }
		}

		public TimeSpan SynchronizeTimePeriod
		{
			get { return _synchrPeriod; }
			set { _synchrPeriod = value; }
		}

		public TimeSpan ConfigurationTimePeriod
		{
			get { return _configPeriod; }
			set { _configPeriod = value; }
		}

		public bool AsyncSetAudit
		{
			get { return _asyncSetAudit; }
			set { _asyncSetAudit = value; }
		}

		public int AsyncSetAuditTimeout
		{
			get { return _asyncSetAuditTimeout; }
			set { _asyncSetAuditTimeout = value; }
		}

		public bool DailyForceUpdate
		{
			get { return _dailyForceUpdate; }
			set { _dailyForceUpdate = value; }
		}

		public TimeSpan DelayTimePeriod
		{
			get { return _delayTimePeriod; }
			set { _delayTimePeriod = value; }
		}

		public int DefaultSiteCollectionLogRetention
		{
			get { return _defaultSiteColllectionLogRetention; }
			set { _defaultSiteColllectionLogRetention = value; }
		}

		public TimeSpan SynchronizationTaskWaitTimeout
		{
			get { return _syncTaskWaitTimeout; }
			set { _syncTaskWaitTimeout = value; }
		}

		/// <summary>
		/// The URL constructor leaves this at TimeSpan.Zero; the copy constructor copies it.
		/// </summary>
		public TimeSpan StartDailyTaskTime
		{
			get { return _startDailyTaskTime; }
			set { _startDailyTaskTime = value; }
		}

		public int UpdateAuditConfigPeriod
		{
			get { return _updateAuditConfigPeriod; }
			set { _updateAuditConfigPeriod = value; }
		}

		public int SaveCachePeriod
		{
			get { return _saveCachePeriod; }
			set { _saveCachePeriod = value; }
		}

		public DeployConfiguration DeployConfiguration
		{
			get { return deployConfiguration; }
		}

		public ReportConfiguration ReportConfiguration
		{
			get { return reportConfiguration; }
		}

		public AuditConfiguration AuditConfiguration
		{
			get { return auditConfiguration; }
		}

		public RetentionConfiguration RetentionConfiguration
		{
			get { return retentionConfiguration; }
		}

		public Account Account
		{
			get { return account; }
		}

		#endregion
	}
}
