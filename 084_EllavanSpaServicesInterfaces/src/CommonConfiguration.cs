/*
 * Holds farm-wide audit and deployment settings that travel both as XML and as a data contract.
 * Three constructors build it: from defaults, from a given version, or as a copy of another
 * instance, and each leaves DeployConfiguration, ViewConfiguration and SharePointEventRetention
 * non-null. The deserialization callbacks restore those three when a payload omits them. TimeSpan
 * settings are hidden from both serializers and travel as tick counts through proxy properties.
 * The version string lives in a VersionHolder field that binary serialization skips and that is
 * recreated before deserialization fills it.
 */
using System;
using System.Xml.Serialization;
using Ellavan.Spa.Common;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
	[Serializable]
	[DataContract]
	public class CommonConfiguration
	{
		/// <summary>
		/// GetCurrentVersion returns this same 2.0 instance on every call; it is separate from the
		/// version each instance stores.
		/// </summary>
		private static readonly Version currentVersion = new Version(2, 0);
		/// <summary>
		/// Binary serialization skips this field, so OnDeserializing has to create it before the
		/// Version property can read or write through it.
		/// </summary>
		[NonSerialized]
		private VersionHolder version;

		public CommonConfiguration()
		{
			// The cast selects the VersionHolder overload that takes a Version.
			version = new VersionHolder((Version)null);

			ResetDeployConfiguration();
			ResetViewConfiguration();
			ResetSharePointEventRetention();
		}

		/// <summary>
		/// Chains to the parameterless constructor, so the nested settings objects are created
		/// there and then replaced with fresh defaults again below, and the four TimeSpan settings
		/// end at zero.
		/// </summary>
		public CommonConfiguration(Version version)
			: this()
		{
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}

			this.version = new VersionHolder(version);

			ResetDeployConfiguration();

			SynchronizeTimePeriod = default(TimeSpan);
			ConfigurationTimePeriod = default(TimeSpan);
			DelayTimePeriod = default(TimeSpan);
			SynchronizationTaskWaitTimeout = default(TimeSpan);

			ResetViewConfiguration();
			ResetSharePointEventRetention();
		}

		/// <summary>
		/// Does not chain to the parameterless constructor, so every member is set here. Nested
		/// settings objects are copied through their own copy constructors, which throw on null, so
		/// other must have all three set, as the other constructors and OnDeserialized leave them.
		/// </summary>
		public CommonConfiguration(CommonConfiguration other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			// The holder is rebuilt from other's holder, so the copy does not share it.
			version = new VersionHolder(other.version);
			DeployConfiguration = new DeployConfiguration(other.DeployConfiguration);
			AutomaticAuditConfiguration = other.AutomaticAuditConfiguration;
			IsProviderEnabled = other.IsProviderEnabled;
			EventServicePort = other.EventServicePort;
			ShowWorkstationInReports = other.ShowWorkstationInReports;
			CollectGroupMemberships = other.CollectGroupMemberships;
			EventsPerRequestCount = other.EventsPerRequestCount;
			SynchronizeTimePeriod = other.SynchronizeTimePeriod;
			ConfigurationTimePeriod = other.ConfigurationTimePeriod;
			DelayTimePeriod = other.DelayTimePeriod;
			AuditContentEvents = other.AuditContentEvents;
			AuditSecurityEvents = other.AuditSecurityEvents;
			CollectSnapshot = other.CollectSnapshot;
			DefaultSiteCollectionLogRetention = other.DefaultSiteCollectionLogRetention;
			UpdateAuditConfigPeriod = other.UpdateAuditConfigPeriod;
			SaveCachePeriod = other.SaveCachePeriod;
			CentralAdministrationUrl = other.CentralAdministrationUrl;
			AuditAllFarm = other.AuditAllFarm;
			AuditViewAllFarm = other.AuditViewAllFarm;
			SynchronizationTaskWaitTimeout = other.SynchronizationTaskWaitTimeout;
			AsyncSetAudit = other.AsyncSetAudit;
			AsyncSetAuditTimeout = other.AsyncSetAuditTimeout;
			DailyForceUpdate = other.DailyForceUpdate;
			ResolveMacAddress = other.ResolveMacAddress;
			MaxThreadsForSites = other.MaxThreadsForSites;
			ViewConfiguration = new ViewAuditConfiguration(other.ViewConfiguration);
			SharePointEventRetention = new SharePointEventRetention(other.SharePointEventRetention);
		}

		[DataMember]
		public DeployConfiguration DeployConfiguration { get; set; }

		[DataMember]
		public bool AutomaticAuditConfiguration { get; set; }

		[DataMember]
		public bool IsProviderEnabled { get; set; }

		[DataMember]
		public int EventServicePort { get; set; }

		[DataMember]
		public bool ShowWorkstationInReports { get; set; }

		[DataMember]
		public bool CollectGroupMemberships { get; set; }

		[DataMember]
		public uint EventsPerRequestCount { get; set; }

		[DataMember]
		public bool AuditSecurityEvents { get; set; }

		[DataMember]
		public bool AuditContentEvents { get; set; }

		[DataMember]
		public bool CollectSnapshot { get; set; }

		[DataMember]
		public bool AuditAllFarm { get; set; }

		[DataMember]
		public bool AuditViewAllFarm { get; set; }

		[DataMember]
		public ViewAuditConfiguration ViewConfiguration { get; set; }

		[DataMember]
		public SharePointEventRetention SharePointEventRetention { get; set; }

		[DataMember]
		public string CentralAdministrationUrl { get; set; }

		[DataMember]
		public bool ResolveMacAddress { get; set; }

		[DataMember]
		public uint MaxThreadsForSites { get; set; }

		/// <summary>
		/// TimeSpan settings have no DataMember and are ignored by XmlSerializer; their values
		/// travel only through the tick proxies below.
		/// </summary>
		[XmlIgnore]
		public TimeSpan SynchronizeTimePeriod { get; set; }

		[XmlIgnore]
		public TimeSpan ConfigurationTimePeriod { get; set; }

		[DataMember]
		public bool AsyncSetAudit { get; set; }

		[DataMember]
		public int AsyncSetAuditTimeout { get; set; }

		[DataMember]
		public bool DailyForceUpdate { get; set; }

		[XmlIgnore]
		public TimeSpan DelayTimePeriod { get; set; }

		[DataMember]
		public Int32 DefaultSiteCollectionLogRetention { get; set; }

		[DataMember]
		public Int32 UpdateAuditConfigPeriod { get; set; }

		[DataMember]
		public Int32 SaveCachePeriod { get; set; }

		[XmlIgnore]
		public TimeSpan SynchronizationTaskWaitTimeout { get; set; }

		/// <summary>
		/// Proxy for DelayTimePeriod in 100-nanosecond ticks: a 30-second delay is written as
		/// 300000000, and reading that value back restores the 30-second span.
		/// </summary>
		[XmlElement("DelayTimePeriod")]
		[DataMember]
		public long DelayTimePeriodTicks
		{
			get
			{
				return DelayTimePeriod.Ticks;
			}
			set
			{
				DelayTimePeriod = new TimeSpan(value);
			}
		}

		[XmlElement("SynchronizeTimePeriod")]
		[DataMember]
		public long SynchronizeTimePeriodTicks
		{
			get
			{
				return SynchronizeTimePeriod.Ticks;
			}
			set
			{
				SynchronizeTimePeriod = new TimeSpan(value);
			}
		}

		[XmlElement("ConfigurationTimePeriod")]
		[DataMember]
		public long ConfigurationTimePeriodTicks
		{
			get
			{
				return ConfigurationTimePeriod.Ticks;
			}
			set
			{
				ConfigurationTimePeriod = new TimeSpan(value);
			}
		}

		/// <summary>
		/// The XML element name differs from the property name, so existing documents must use this
		/// name.
		/// </summary>
		[XmlElement("WaitSynchronizationTaskTimeout")]
		[DataMember]
		public long WaitSynchronizationTaskTimeoutTicks
		{
			get
			{
				return SynchronizationTaskWaitTimeout.Ticks;
			}
			set
			{
				SynchronizationTaskWaitTimeout = new TimeSpan(value);
			}
		}

		/// <summary>
		/// Written as an XML attribute; get and set pass straight to the holder, which must already
		/// exist when this runs.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public String Version
		{
			get
			{
				return version.Text;
			}

			set
			{
				version.Text = value;
			}
		}

		/// <summary>
		/// Reads this instance's own version through the holder, unlike GetCurrentVersion, which
		/// returns the fixed current version.
		/// </summary>
		public Version GetVersionNumber()
		{
			return version.GetVersionNumber();
		}

		public static Version GetCurrentVersion()
		{
			return currentVersion;
		}

		private void ResetDeployConfiguration()
		{
			DeployConfiguration = new DeployConfiguration();
		}

		private void ResetViewConfiguration()
		{
			ViewConfiguration = new ViewAuditConfiguration();
		}

		private void ResetSharePointEventRetention()
		{
			SharePointEventRetention = new SharePointEventRetention();
		}

		/// <summary>
		/// Data contract and binary deserialization skip constructors, so the holder is created
		/// here before the Version member is assigned; the ?? keeps any holder that already exists.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext ctx)
		{
			version = version ?? new VersionHolder();
		}

		/// <summary>
		/// Replaces missing nested settings with defaults, so the copy constructor and callers can
		/// rely on them being non-null.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext ctx)
		{
			if (DeployConfiguration == null)
			{
				ResetDeployConfiguration();
			}
			if (ViewConfiguration == null)
			{
				ResetViewConfiguration();
			}
			if (SharePointEventRetention == null)
			{
				ResetSharePointEventRetention();
			}
		}
	}
}
