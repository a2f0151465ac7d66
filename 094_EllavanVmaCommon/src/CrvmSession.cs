/*
 * Carries one session's snapshot file names, timestamps, flags, target details and attached
 * handler, statistics and audit targets as a plain mutable record; every property reads and writes
 * its own backing field with no checks, so keeping the fields consistent is left to the code that
 * fills it.
 */
using System;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common
{
	public class CrvmSession
	{
		/// <summary>
		/// Like the other string fields here, this starts as null until a caller sets it; nothing
		/// checks that the name is non-empty.
		/// </summary>
		private string snapshotFileName;

		public string SnapshotFileName
		{
			get
			{
				return this.snapshotFileName;
			}
			set
			{
				this.snapshotFileName = value;
			}
		}

		private string name;

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Stored exactly as given and never converted or compared with ServerTime, so its
		/// DateTimeKind is whatever the setter received; if never set it stays DateTime.MinValue.
		/// </summary>
		private DateTime dateTimeGenerated;

		public DateTime DateTimeGenerated
		{
			get
			{
				return this.dateTimeGenerated;
			}
			set
			{
				this.dateTimeGenerated = value;
			}
		}

		private DateTime serverTime;

		public DateTime ServerTime
		{
			get
			{
				return this.serverTime;
			}
			set
			{
				this.serverTime = value;
			}
		}

		private CRVMObjectHandler objectHandler;

		public CRVMObjectHandler ObjectHandler
		{
			get
			{
				return this.objectHandler;
			}
			set
			{
				this.objectHandler = value;
			}
		}

		/// <summary>
		/// Independent of SnapshotFileName; assigning one never updates the other.
		/// </summary>
		private string previousSnapshotFileName;

		public string PreviousSnapshotFileName
		{
			get
			{
				return this.previousSnapshotFileName;
			}
			set
			{
				this.previousSnapshotFileName = value;
			}
		}

		/// <summary>
		/// False by default, so a session reads as unsuccessful until a caller explicitly sets it
		/// true.
		/// </summary>
		private bool isSucceded;

		public bool IsSucceded
		{
			get
			{
				return this.isSucceded;
			}
			set
			{
				this.isSucceded = value;
			}
		}

		private CrvmUsageStatistics usageStatistics;

		public CrvmUsageStatistics UsageStatistics
		{
			get
			{
				return this.usageStatistics;
			}
			set
			{
				this.usageStatistics = value;
			}
		}

		private bool compactSnapshot;

		public bool CompactSnapshot
		{
			get
			{
				return this.compactSnapshot;
			}
			set
			{
				this.compactSnapshot = value;
			}
		}

		private bool isSit;

		public bool IsSit
		{
			get
			{
				return this.isSit;
			}
			set
			{
				this.isSit = value;
			}
		}

		/// <summary>
		/// The getter hands back the same array instance, so changing its elements through
		/// ADADomains changes what this session holds.
		/// </summary>
		private string[] adaDomains;

		public string[] ADADomains
		{
			get
			{
				return this.adaDomains;
			}
			set
			{
				this.adaDomains = value;
			}
		}

		/// <summary>
		/// A single string rather than a list; this class does no splitting or parsing of its
		/// contents.
		/// </summary>
		private string sessionIds;

		public string SessionIds
		{
			get
			{
				return this.sessionIds;
			}
			set
			{
				this.sessionIds = value;
			}
		}

		private string sitSessionIds;

		public string SitSessionIds
		{
			get
			{
				return this.sitSessionIds;
			}
			set
			{
				this.sitSessionIds = value;
			}
		}

		private string targetSystem;

		public string TargetSystem
		{
			get
			{
				return this.targetSystem;
			}
			set
			{
				this.targetSystem = value;
			}
		}

		/// <summary>
		/// Null until set, so callers comparing versions must handle the unset case.
		/// </summary>
		private Version targetVersion;

		public Version TargetVersion
		{
			get
			{
				return this.targetVersion;
			}
			set
			{
				this.targetVersion = value;
			}
		}

		private string monitoringPlan;

		public string MonitoringPlan
		{
			get
			{
				return this.monitoringPlan;
			}
			set
			{
				this.monitoringPlan = value;
			}
		}

		private string serverName;

		public string ServerName
		{
			get
			{
				return this.serverName;
			}
			set
			{
				this.serverName = value;
			}
		}

		private AuditTargetsHolder auditTargets;

		public AuditTargetsHolder AuditTargets
		{
			get
			{
				return this.auditTargets;
			}
			set
			{
				this.auditTargets = value;
			}
		}
	}
}
