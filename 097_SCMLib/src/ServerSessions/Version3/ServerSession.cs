using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using SCMLib.ConfigVersion;
using SCMLib.DataCollectors.EventLog;
using SCMLib.ServerAnalysis;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.ServerSessions.Version3
{
	/// <summary>
	///     Class containing information about collected data. 
	/// </summary>
	[Serializable()]
	public class ServerSession : IComparable<ServerSession>, IConverter
	{

		private EditionType edition;

		/// <summary>
		///     Edition type. 
		/// </summary>
		public EditionType Edition
		{
			get { return edition; }
			set { edition = value; }
		}


		private Version version;

		/// <summary>
		///     Class version. 
		/// </summary>
		[XmlIgnore()]
		public Version Version
		{
			get { return version; }
			set { version = value; }
		}

		/// <summary>
		///     Class version. 
		/// </summary>
		public string VersionString
		{
			// Returns null while no version is set, so the serializer writes no element for it.
			get
			{
				if (version == null)
					return null;
				else
					return version.ToString();
			}
			// A null string still sets a version, new Version() being 0.0, so Version is never
			// null after this setter runs.
			set
			{
				if (value != null)
					version = new Version(value);
				else
					version = new Version();
			}
		}


		/// <summary>
		///     Server name. 
		/// </summary>
		public string ServerName
		{
			// Read-only, so the serializer does not write it; it is derived from Node each time
			// and is null when Node or its ServerData is missing.
			get
			{
				if ((node != null) && (node.ServerData != null))
					return node.ServerData.ServerName;
				else
					return null;
			}
		}


		private BaseNode node;

		/// <summary>
		///     Server information. 
		/// </summary>
		public BaseNode Node
		{
			get { return node; }
			set { node = value; }
		}


		private Collection<LastEventInfo> eventLogPosition = new Collection<LastEventInfo>();

		/// <summary>
		///     Event log last read event. 
		/// </summary>
		public Collection<LastEventInfo> EventLogPosition
		{
			// No setter: the XML serializer fills this collection through the getter by adding
			// items, and ConvertFrom adds to it the same way.
			get { return eventLogPosition; }
		}

		/// <summary>
		///     Retrieves the last information about log on the server. 
		/// </summary>
		/// <param name="logName">Log name. </param>
		/// <param name="serverName">Server name. </param>
		/// <returns>Last occurred event in parameterized log on the server or the first log event if nothing was processed. </returns>
		public LastEventInfo GetEventLogPosition(string logName, string serverName)
		{
			// Matches on log name and server name ignoring case, and returns the first entry that
			// matches both; later duplicates are never seen.
			foreach (LastEventInfo lastInfo in eventLogPosition)
			{
				if (!StringComparer.OrdinalIgnoreCase.Equals(lastInfo.LogName, logName))
					continue;
				if (StringComparer.OrdinalIgnoreCase.Equals(lastInfo.ServerName, serverName))
					return lastInfo;
			}

			// When nothing matches, the result comes from GetInitialEventInfo and is not added to
			// the collection, so a caller has to add it to keep the position.
			return LastEventInfo.GetInitialEventInfo(logName, serverName);
		}

		/// <summary>
		///     Time interval of collected server data. 
		/// </summary>
		private List<SystemSnapshotFile> systemSnapshots = new List<SystemSnapshotFile>();

		/// <summary>
		///      Time interval of collected server data. 
		/// </summary>
		public List<SystemSnapshotFile> SystemSnapshots
		{
			get { return systemSnapshots; }
			set
			{
				// A null value is replaced with an empty list so that callers can enumerate and
				// add without null checks.
				if (value != null)
					systemSnapshots = value;
				else
					systemSnapshots = new List<SystemSnapshotFile>();
			}
		}

		/// <summary>
		///     Event log data. 
		/// </summary>
		private List<EventLogFile> eventLogs = new List<EventLogFile>();

		/// <summary>
		///     Event log data. 
		/// </summary>
		public List<EventLogFile> EventLogs
		{
			get { return eventLogs; }
			set { eventLogs = (value != null ? value : new List<EventLogFile>()); }
		}

		/// <summary>
		/// Both times default to the moment of construction in UTC; deserialization or ConvertFrom
		/// overwrites them when the saved data has them.
		/// </summary>
		private DateTime startTime = DateTime.UtcNow;

		/// <summary>
		///     Time interval of events collected from event log. 
		/// </summary>
		public DateTime StartTime
		{
			get { return startTime; }
			set { startTime = value; }
		}

		private DateTime endTime = DateTime.UtcNow;

		/// <summary>
		///     Time interval of events collected from event log. 
		/// </summary>
		public DateTime EndTime
		{
			get { return endTime; }
			set { endTime = value; }
		}


		private bool isClosed;

		/// <summary>
		///     Indicates whether data collection was complete. 
		/// </summary>
		public bool IsClosed
		{
			get { return isClosed; }
			set { isClosed = value; }
		}


		/// <summary>
		///     Guid which is used to separate multiple instances of Data Collecting Agent. 
		/// </summary>
		private Guid agentTaskId = Guid.NewGuid();

		/// <summary>
		///     Guid which is used to separate multiple instances of Data Collecting Agent. 
		/// </summary>
		public Guid AgentTaskId
		{
			get { return agentTaskId; }
			set { agentTaskId = value; }
		}


		private bool lastAgentUse;

		/// <summary>
		///     Flag indicating if the agent scan is the last needed for this session. 
		/// </summary>
		public bool LastAgentUse
		{
			get { return lastAgentUse; }
			set { lastAgentUse = value; }
		}

		/// <summary>
		///     Session file name. 
		/// </summary>
		public string FileName
		{
			// Derived from startTime alone, so two sessions started at the same moment give the
			// same file name.
			get { return SCSnapFunctions.GetSnapshotFileNameWoExt(startTime) + Globals.SessionFileExtension; }
		}

		/// <summary>
		/// XmlIgnore keeps this out of the saved file; the getter recreates a list when a null was
		/// set.
		/// </summary>
		private List<BaseNode> nodeList = new List<BaseNode>();

		/// <summary>
		///     Session node list. 
		/// </summary>
		[XmlIgnore()]
		public List<BaseNode> NodeList
		{
			get
			{
				if (nodeList == null)
					nodeList = new List<BaseNode>();
				return nodeList;
			}
			set { nodeList = value; }
		}

		/// <summary>
		///     Overrides default comparison operator. 
		/// </summary>
		/// <param name="other">An object to compare with this instance. </param>
		/// <returns>Comparison result. </returns>
		public int CompareTo(ServerSession other)
		{
			// Sessions sort by start time only; other must not be null or this throws
			// NullReferenceException.
			return startTime.CompareTo(other.startTime);
		}

		/// <summary>
		///     Last configuration. 
		/// </summary>
		private Configuration lastConfiguration;

		/// <summary>
		///     Last configuration. 
		/// </summary>
		public Configuration LastConfiguration
		{
			// Lazily creates a Configuration with an empty AuditType, so callers can reach Audit
			// without a null check.
			get
			{
				if (lastConfiguration == null)
				{
					lastConfiguration = new Configuration();
					lastConfiguration.Audit = new AuditType();
				}
				return lastConfiguration;
			}
			set { lastConfiguration = value; }
		}

		/// <summary>
		///     Last applied custom registry keys. 
		/// </summary>
		private Collection<string> lastCustomRegistryKeys = new Collection<string>();

		/// <summary>
		///     Last applied custom registry keys. 
		/// </summary>
		public Collection<string> LastCustomRegistryKeys
		{
			// No setter: the serializer and ConvertFrom fill it by adding items.
			get
			{
				if (lastCustomRegistryKeys == null)
					lastCustomRegistryKeys = new Collection<string>();
				return lastCustomRegistryKeys;
			}
		}

		/// <summary>
		/// Monitoring plan item name.
		/// </summary>
		private string monitoringPlanItemName;

		public string MonitoringPlanItemName
		{
			get { return monitoringPlanItemName; }
			set { monitoringPlanItemName = value; }
		}

		/// <summary>
		/// Monitoring plan item type.
		/// </summary>
		private string monitoringPlanItemType;

		public string MonitoringPlanItemType
		{
			get { return monitoringPlanItemType; }
			set { monitoringPlanItemType = value; }
		}

		private SessionPosition position = new SessionPosition();

		/// <summary>
		/// Session position.
		/// </summary>
		public SessionPosition Position
		{
			get { return position; }
			set { position = value; }
		}

		#region IConverter Members

		public System.Collections.Generic.ICollection<Type> CanConvertFrom()
		{
			return new Type[] {typeof (Version2.ServerSession)};
		}

		/// <summary>
		/// Builds a new Version3 session from a Version2 one; only the exact Version2 type is
		/// accepted, not subclasses.
		/// </summary>
		public object ConvertFrom(object config)
		{
			if (config == null)
				throw new ArgumentNullException("config");
			if (config.GetType() != typeof (Version2.ServerSession))
				throw new ArgumentOutOfRangeException(Funcs.Formatter("Conversion from {0} type is not supported", new object[] { config.GetType() }));

			Version2.ServerSession conf = (Version2.ServerSession) config;
			ServerSession configOut = new ServerSession();

			//Session
			configOut.agentTaskId = conf.AgentTaskId;
			configOut.Edition = conf.Edition;
			configOut.EndTime = conf.EndTime;

			foreach (Version0.EventLogFile evlIn in conf.EventLogs)
			{
				// The Version0 file entry has no event range, so the first and last event numbers
				// and times are parsed back out of its file name.
				EventLogFile evlOut = new EventLogFile(evlIn.FileName, evlIn.ServerName, evlIn.LogName, evlIn.FileType);
				UInt64 firstEventNumber;
				DateTime firstEventTime;
				UInt64 lastEventNumber;
				DateTime lastEventTime;
				EventCollectorHelper.ParseEventFileName(evlIn.FileName, out firstEventNumber, out firstEventTime, out lastEventNumber, out lastEventTime);
				evlOut.FirstEventNumber = firstEventNumber;
				evlOut.FirstEventTime = firstEventTime;
				evlOut.LastEventNumber = lastEventNumber;
				evlOut.LastEventTime = lastEventTime;
				configOut.EventLogs.Add(evlOut);
			}
			configOut.IsClosed = conf.IsClosed;
			configOut.LastAgentUse = conf.LastAgentUse;
			configOut.Node = conf.Node;
			configOut.StartTime = conf.StartTime;
			// The snapshot list, Node, LastConfiguration and Position are assigned as they are, so
			// old and new sessions share those objects.
			configOut.SystemSnapshots = conf.SystemSnapshots;
			configOut.Version = conf.Version;
			configOut.LastConfiguration = conf.LastConfiguration;
			// The target keeps the empty list made at construction; it is cleared and then filled
			// because the property has no setter.
			configOut.LastCustomRegistryKeys.Clear();
			foreach (string r in conf.LastCustomRegistryKeys)
			{
				configOut.LastCustomRegistryKeys.Add(r);
			}
			// Entries are added one by one because EventLogPosition has no setter; the
			// LastEventInfo objects are shared with the source.
			foreach (LastEventInfo last in conf.EventLogPosition)
			{
				configOut.EventLogPosition.Add(last);
			}
			configOut.Position = conf.Position;
			configOut.MonitoringPlanItemName = conf.MonitoringPlanItemName;
			configOut.MonitoringPlanItemType = conf.MonitoringPlanItemType;

			return configOut;
		}

		#endregion
	}
}
