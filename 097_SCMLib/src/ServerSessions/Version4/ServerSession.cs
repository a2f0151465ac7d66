using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;
using SCMLib.DataCollectors.EventLog;
using SCMLib.ServerAnalysis;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.ServerSessions.Version4
{
	/// <summary>
	/// Class containing information about collected data.
	/// </summary>
	[Serializable()]
	public class ServerSession : IComparable<ServerSession>, IConverter
	{
		private SessionStageType stage;
		/// <summary>
		/// Session stage.
		/// </summary>
		public SessionStageType Stage
		{
			get { return stage; }
			set { stage = value; }
		}

        private Collection<string> lastCustomRegistryKeys = new Collection<string>();
        /// <summary>
        /// Last applied custom registry keys.
        /// </summary>
        public Collection<string> LastCustomRegistryKeys
        {
            get { return lastCustomRegistryKeys; }
            set { lastCustomRegistryKeys = value; }
        }

		private Version version;
		/// <summary>
		/// Class version.
		/// </summary>
		[XmlIgnore]
		public Version Version
		{
			get { return version; }
			set { version = value; }
		}

		/// <summary>
		/// Class version.
		/// </summary>
		public string VersionString
		{
			// Null when no version is set, so the serializer writes no element for it.
			get { return version?.ToString(); }
			// An empty or null string gives 0.0, so Version is not null after this setter runs.
			set { version = string.IsNullOrEmpty(value) ? new Version() : new Version(value); }
		}

		private BaseNode node;
		/// <summary>
		/// Server information.
		/// </summary>
		public BaseNode Node
		{
			get { return node; }
			set { node = value; }
		}

		/// <summary>
		/// Server name.
		/// </summary>
		public string ServerName { get { return Node?.ServerData?.ServerName; } }

		private String monitoringPlanItemName;
		/// <summary>
		/// Monitoring plan item name.
		/// </summary>
		public string MonitoringPlanItemName
		{
			get { return monitoringPlanItemName; }
			set { monitoringPlanItemName = value; }
		}

		private String monitoringPlanItemType;
		/// <summary>
		/// Monitoring plan item type.
		/// </summary>
		public string MonitoringPlanItemType
		{
			get { return monitoringPlanItemType; }
			set { monitoringPlanItemType = value; }
		}

		private Collection<LastEventInfo> lastEventLogPositions = new Collection<LastEventInfo>();
		/// <summary>
		/// Event log last read event.
		/// </summary>
		public Collection<LastEventInfo> LastEventLogPositions
		{
			get { return lastEventLogPositions; }
			set { lastEventLogPositions = value; }
		}

		/// <summary>
		/// Retrieves the last information about log on the server.
		/// </summary>
		/// <param name="logName">Log name.</param>
		/// <param name="serverName">Server name.</param>
		/// <returns>Last occurred event in parameterized log on the server or the first log event if nothing was processed.</returns>
		public LastEventInfo GetEventLogPosition(string logName, string serverName)
		{
			// Returns the first entry whose log and server names match ignoring case; otherwise a
			// fresh initial entry that is not stored here.
			return LastEventLogPositions.Where(lastInfo => StringComparer.OrdinalIgnoreCase.Equals(lastInfo.LogName, logName))
				.Where(lastInfo => StringComparer.OrdinalIgnoreCase.Equals(lastInfo.ServerName, serverName))
				.FirstOrDefault() ?? LastEventInfo.GetInitialEventInfo(logName, serverName);
		}
		/// <summary>
		/// Time interval of collected server data.
		/// </summary>
		private List<SystemSnapshotFile> _systemSnapshots = new List<SystemSnapshotFile>();
		/// <summary>
		/// Time interval of collected server data.
		/// </summary>
		public List<SystemSnapshotFile> SystemSnapshots
		{
			get { return _systemSnapshots; }
			set { _systemSnapshots = value ?? new List<SystemSnapshotFile>(); }
		}

		private List<EventLogFile> _eventLogs = new List<EventLogFile>();
		/// <summary>
		/// Event log data.
		/// </summary>
		public List<EventLogFile> EventLogs
		{
			get { return _eventLogs; }
			set { _eventLogs = value ?? new List<EventLogFile>(); }
		}

		/// <summary>
		/// Session file name.
		/// </summary>
		public string FileName { get { return SCSnapFunctions.GetSnapshotFileNameWoExt(SessionTime.Start) + Globals.SessionFileExtension; } }

		/// <summary>
		/// Overrides default comparison operator.
		/// </summary>
		/// <param name="other">An object to compare with this instance. </param>
		/// <returns>Comparison result.</returns>
		public int CompareTo(ServerSession other)
		{
			// Sorts by session start only; other and both SessionTime values must be non-null.
			return SessionTime.Start.CompareTo(other.SessionTime.Start);
		}

		private TimeInterval sessionTime = new TimeInterval();
		/// <summary>
		/// Session started and ended time
		/// </summary>
		public TimeInterval SessionTime
		{
			get { return sessionTime; }
			set { sessionTime = value; }
		}

		private TimeInterval snapshotCollectingTime = new TimeInterval();
		/// <summary>
		/// Time when snapshots was collected
		/// </summary>
		public TimeInterval SnapshotCollectingTime
		{
			get { return snapshotCollectingTime; }
			set { snapshotCollectingTime = value; }
		}

		private TimeInterval eventLogsCollectingTime = new TimeInterval();
		/// <summary>
		/// Time when event logs were collected
		/// </summary>
		public TimeInterval EventLogsCollectingTime
		{
			get { return eventLogsCollectingTime; }
			set { eventLogsCollectingTime = value; }
		}

		private TimeInterval eventCollectionTime = new TimeInterval();
		/// <summary>
		/// Time when event-based data was collected
		/// </summary>
		public TimeInterval EventCollectionTime
		{
			get { return eventCollectionTime; }
			set { eventCollectionTime = value; }
		}

		private TimeInterval dataAnalysisTime = new TimeInterval();
		/// <summary>
		/// Time during data analysis performed
		/// </summary>
		public TimeInterval DataAnalysisTime
		{
			get { return dataAnalysisTime; }
			set { dataAnalysisTime = value; }
		}

		private TimeInterval analyzeEventbasedTime = new TimeInterval();
		/// <summary>
		/// Time when event-based data was analyzed
		/// </summary>
		public TimeInterval AnalyzeEventbasedTime
		{
			get { return analyzeEventbasedTime; }
			set { analyzeEventbasedTime = value; }
		}

		/// <summary>
		/// Defaults to the moment of construction in UTC until deserialization or ConvertFrom sets
		/// it.
		/// </summary>
		private DateTime analizedEventbasedOffset = DateTime.UtcNow;
		/// <summary>
		/// Time point of already processed event-based data
		/// </summary>
		public DateTime AnalizedEventbasedOffset
		{
			get { return analizedEventbasedOffset; }
			set { analizedEventbasedOffset = value; }
		}

		private bool isClosed;
		/// <summary>
		/// Indicates whether data collection was complete.
		/// </summary>
		public bool IsClosed
		{
			get { return isClosed; }
			set { isClosed = value; }
		}

		/// <summary>
		/// Last configuration.
		/// </summary>
		private Configuration _lastConfiguration;
		/// <summary>
		/// Last configuration.
		/// </summary>
		public Configuration LastConfiguration
		{
			// Creates an empty Configuration on first read; unlike Version3 it leaves Audit unset.
			get { return _lastConfiguration ?? (_lastConfiguration = new Configuration()); }
			set { _lastConfiguration = value; }
		}

		#region IConverter Members

		public System.Collections.Generic.ICollection<Type> CanConvertFrom()
		{
			return new Type[] { typeof(Version3.ServerSession) };
		}

		/// <summary>
		/// Accepts only the exact Version3 type; any other type, subclasses included, throws.
		/// </summary>
		public object ConvertFrom(object ss)
		{
			if (ss == null)
				throw new ArgumentNullException("ss");
			if (ss.GetType() != typeof(Version3.ServerSession))
				throw new ArgumentOutOfRangeException(Funcs.Formatter("Conversion from {0} type is not supported", new object[] { ss.GetType() }));

			Version3.ServerSession sv3 = (Version3.ServerSession)ss;
			var res = new ServerSession
			{
				SessionTime = new TimeInterval(sv3.StartTime, sv3.EndTime), 
				SnapshotCollectingTime = new TimeInterval(sv3.StartTime, sv3.EndTime),
				AnalyzeEventbasedTime = new TimeInterval(sv3.StartTime, sv3.Position.DataAnalysisEventOffset),
							
				AnalizedEventbasedOffset = sv3.Position.DataAnalysisEventOffset,
				
				SystemSnapshots = sv3.SystemSnapshots,
				EventLogs = sv3.EventLogs,
				LastEventLogPositions = sv3.EventLogPosition,

				LastConfiguration = sv3.LastConfiguration,
				LastCustomRegistryKeys = sv3.LastCustomRegistryKeys,

				Version = sv3.Version,
				Node = sv3.Node,
				Stage = sv3.Position.Stage,
				IsClosed = sv3.IsClosed,
				MonitoringPlanItemName = sv3.MonitoringPlanItemName,
				MonitoringPlanItemType = sv3.MonitoringPlanItemType,
			};
			return res;
		}

		#endregion
	}
}
