/*
 * Holds host and server tuning values, token lifetimes, a custom certificate setting and four
 * storage-settings objects, each with a default given by its field initializer. Every public
 * property carries the same TranslateMember attribute with MissingRead set to Preserve, so the
 * tree translator is told to treat a missing member the same way for every setting. The
 * constructor runs after the field initializers, so it can reach the four storage objects through
 * their properties and set their writer and reader block values.
 */
using System.CodeDom;
using SCMLib.ConfServer.TreeTranslator;

namespace SCMLib.ConfServer
{
	internal class WsaGlobalConfig
	{
		/// <summary>
		/// The counts and rates below are plain ints with no range checks, so the setters store any
		/// value as given, including zero or a negative number.
		/// </summary>
		private int hostHttpThreadCount = 10;

		private int serverDiscoverySlotCount = 32;

		private int serverProcessingSlotCount = 20;

		private int hostCpuRate = 50;

		private int hostCpuRateLimitEngine = 0;

		private uint hostTraceLevel = 25;
		/// <summary>
		/// 72 hours is three days.
		/// </summary>
		private int ipRangeServersIncludeInLicenseIntervalHours = 72;

		private int mpRepopulationIntervalSeconds = 60;

		/// <summary>
		/// 300 seconds is five minutes, and the long-term period below, 604800 seconds, is 7 × 24 ×
		/// 3600, which is one week.
		/// </summary>
		private int shortTermTokenPeriodSeconds = 300;

		private int longTermTokenPeriodSeconds = 604800;

		/// <summary>
		/// Each reference-typed field gets its own new instance, so no two settings share an object
		/// unless a setter later assigns the same one to both.
		/// </summary>
		private CustomCertificateType customCertificateInfo = new CustomCertificateType();

		private TwinStorageSettingsType agentActivityQueueStorage = new TwinStorageSettingsType();
		
		private TwinStorageSettingsType agentHealthLogStorage = new TwinStorageSettingsType();
		
		private TwinStorageSettingsType activityQueueStorage = new TwinStorageSettingsType();
		
		private TwinStorageSettingsType activitySummaryStorage = new TwinStorageSettingsType();

		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int HostHttpThreadCount
		{
			get
			{
				return this.hostHttpThreadCount;
			}
			set
			{
				this.hostHttpThreadCount = value;
			}
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int ServerDiscoverySlotCount
		{
			get
			{
				return this.serverDiscoverySlotCount;
			}
			set
			{
				this.serverDiscoverySlotCount = value;
			}
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int ServerProcessingSlotCount
		{
			get
			{
				return this.serverProcessingSlotCount;
			}
			set
			{
				this.serverProcessingSlotCount = value;
			}
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int HostCpuRate
		{
			get
			{
				return this.hostCpuRate;
			}
			set
			{
				this.hostCpuRate = value;
			}
		}

		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int HostCpuRateLimitEngine
		{
			get
			{
				return this.hostCpuRateLimitEngine;
			}
			set
			{
				this.hostCpuRateLimitEngine = value;
			}
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public uint HostTraceLevel
		{
			get
			{
				return this.hostTraceLevel;
			}
			set
			{
				this.hostTraceLevel = value;
			}
		}

		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int IPRangeServersIncludeInLicenseIntervalHours
		{
			get { return this.ipRangeServersIncludeInLicenseIntervalHours; }
			set { this.ipRangeServersIncludeInLicenseIntervalHours = value; }
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int MpRepopulationIntervalSeconds
		{
			get
			{
				return this.mpRepopulationIntervalSeconds;
			}
			set
			{
				this.mpRepopulationIntervalSeconds = value;
			}
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int ShortTermTokenPeriodSeconds
		{
			get
			{
				return this.shortTermTokenPeriodSeconds;
			}
			set
			{
				this.shortTermTokenPeriodSeconds = value;
			}
		}
		
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public int LongTermTokenPeriodSeconds
		{
			get
			{
				return this.longTermTokenPeriodSeconds;
			}
			set
			{
				this.longTermTokenPeriodSeconds = value;
			}
		}

		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public CustomCertificateType CustomCertificateInfo
		{
			// The getter hands out the stored reference itself, so a caller that changes its
			// members changes this configuration; the setter replaces the whole object with
			// whatever is assigned.
			get { return customCertificateInfo; }
			set { customCertificateInfo = value; }
		}

		/// <summary>
		/// Default viarability settings for agent activity queue storages
		/// </summary>
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public TwinStorageSettingsType DefaultAgentActivityQueueStorage
		{
			get { return agentActivityQueueStorage; }
			set { agentActivityQueueStorage = value; }
		}

		/// <summary>
		/// Default viarability settings for agent health log storages
		/// </summary>
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public TwinStorageSettingsType DefaultAgentHealthLogStorage
		{
			get { return agentHealthLogStorage; }
			set { agentHealthLogStorage = value; }
		}

		/// <summary>
		/// Default viarability settings for activity queue storages
		/// </summary>
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public TwinStorageSettingsType DefaultActivityQueueStorage
		{
			get { return activityQueueStorage; }
			set { activityQueueStorage = value; }
		}

		/// <summary>
		/// Default viarability settings for activity summary storages
		/// </summary>
		[TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
		public TwinStorageSettingsType DefaultActivitySummaryStorage
		{
			get { return activitySummaryStorage; }
			set { activitySummaryStorage = value; }
		}



		/// <summary>
		/// The block values are set through the getters, which return the objects made by the field
		/// initializers, so the changes land on those instances. A later call to one of the storage
		/// setters replaces that object, and these values are lost unless the new object carries
		/// them.
		/// </summary>
		public WsaGlobalConfig()
		{
			// Activity queue, agent activity queue and agent health log storage use 100 for both
			// writer and reader, while activity summary storage uses 10000, a hundred times
			// larger.
			this.DefaultActivityQueueStorage.WriterStorageBlockAr = 100;
			this.DefaultActivityQueueStorage.ReaderStorageBlockAr = 100;

			// Writer and reader values are kept equal for each of the four storages.
			this.DefaultActivitySummaryStorage.
				WriterStorageBlockAr = 10000;
			this.DefaultActivitySummaryStorage.
				ReaderStorageBlockAr = 10000;

			this.DefaultAgentActivityQueueStorage.
				WriterStorageBlockAr = 100;
			this.DefaultAgentActivityQueueStorage.
				ReaderStorageBlockAr = 100;

			this.DefaultAgentHealthLogStorage.
				WriterStorageBlockAr = 100;
			this.DefaultAgentHealthLogStorage.
				ReaderStorageBlockAr = 100;
		}

	}
}
