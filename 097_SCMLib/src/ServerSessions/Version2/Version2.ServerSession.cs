using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SCMLib.DataCollectors.EventLog;
using System.Xml.Serialization;
using SCMLib;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions.Version0;

namespace SCMLib.ServerSessions.Version2
{
    // A version 2 session lists its event log files as version 0 entries (the version 3 converter reads them so).
    using EventLogFile = SCMLib.ServerSessions.Version0.EventLogFile;

    /// <summary>
    /// Represent session (snapshot item) registered in snapshot directory.
    /// Defines snapshot items ordering by start time. 
    /// </summary>
    /// <remarks>
    /// List of ServerSessions is possible to sort (<see cref="IComparable{T}"/>).
    /// </remarks>
    [Serializable]
    public class ServerSession : IComparable<ServerSession>, SCMLib.ConfigVersion.IConverter
    {
        private EditionType edition;
        private Version version;
        private BaseNode node;
        private bool isClosed;
        private bool lastAgentUse;
        private SCMLib.TaskInfo.Version3.Configuration lastConfiguration;
        private Collection<LastEventInfo> eventLogPosition = new Collection<LastEventInfo>();
        private List<SystemSnapshotFile> systemSnapshots = new List<SystemSnapshotFile>();
        private List<EventLogFile> eventLogs = new List<EventLogFile>();
        /// <summary>
        /// Start and end default to the UTC time of construction, so a new session is zero length
        /// until EndTime is set.
        /// </summary>
        private DateTime startTime = DateTime.UtcNow;
        private DateTime endTime = DateTime.UtcNow;
        /// <summary>
        /// Each new session gets a fresh agent task id unless deserialization overwrites it.
        /// </summary>
        private Guid agentTaskId = Guid.NewGuid();
        private List<BaseNode> nodeList = new List<BaseNode>();
        private Collection<string> lastCustomRegistryKeys = new Collection<string>();
        private SessionPosition position = new SessionPosition();

        public ServerSession()
        {
        }

        /// <summary>
        /// Gets or sets application edition type assigned to session.
        /// </summary>
        public EditionType Edition { get { return edition; } set { edition = value; } }
        
        /// <summary>
        /// Version is excluded from XML and round-trips through VersionString instead.
        /// </summary>
        [XmlIgnore]
        public Version Version { get { return version; } set { version = value; } }
        public string VersionString
        {
            // A null version serializes as no element rather than as an empty string.
            get { return version != null ? version.ToString() : null; }
            set 
            {
                // A null value yields version 0.0 rather than null, so a loaded session never has
                // a null Version.
                if (value != null)
                    version = new Version(value);
                else
                    version = new Version();  
            }
        }
        
        /// <summary>
        /// Null when there is no node or the node has no server data.
        /// </summary>
        public string ServerName { get { return node != null && node.ServerData != null ? node.ServerData.ServerName : null; } }
        public BaseNode Node { get { return node; } set { node = value; } }
        public Collection<LastEventInfo> EventLogPosition { get { return eventLogPosition; } }
        
        /// <summary>
        /// Assigning null resets the list to empty, so callers can always enumerate it.
        /// </summary>
        public List<SystemSnapshotFile> SystemSnapshots { get { return systemSnapshots; } set { systemSnapshots = value != null ? value : new List<SystemSnapshotFile>(); } }
        public List<EventLogFile> EventLogs { get { return eventLogs; } set { eventLogs = value != null ? value : new List<EventLogFile>(); } }
        
        public DateTime StartTime { get { return startTime; } set { startTime = value; } }
        public DateTime EndTime { get { return endTime; } set { endTime = value; } }
        
        public bool IsClosed { get { return isClosed; } set { isClosed = value; } }

        public Guid AgentTaskId { get { return agentTaskId; } set { agentTaskId = value; } }

        public bool LastAgentUse { get { return lastAgentUse; } set { lastAgentUse = value; } }

        /// <summary>
        /// The file name derives only from the start time, so two sessions with the same start time
        /// map to the same file.
        /// </summary>
        public string FileName { get { return SCSnapFunctions.GetSnapshotFileNameWoExt(startTime) + Globals.SessionFileExtension; } }

        /// <summary>
        /// Gets and sets list of nodes.
        /// </summary>
        /// <remarks>
        /// List of nodes might be modifieble and it is not neccessary to set 
        /// the property to new instance manually. The property is designed to
        /// be used in serializer.
        /// </remarks>
        [XmlIgnore]
        public List<BaseNode> NodeList { get { if (nodeList == null) nodeList = new List<BaseNode>(); return nodeList; } set { nodeList = value; } }

        /// <summary>
        /// Sessions sort by start time alone; equal start times compare as equal, and a null
        /// argument throws.
        /// </summary>
        public int CompareTo(ServerSession other)
        {
            return startTime.CompareTo(other.startTime);
        }
		
        /// <summary>
        /// Gets and sets data configuration of the latest session.
        /// </summary>
        public SCMLib.TaskInfo.Version3.Configuration LastConfiguration { get { if (lastConfiguration == null) { lastConfiguration = new SCMLib.TaskInfo.Version3.Configuration(); lastConfiguration.Audit = new SCMLib.TaskInfo.Version3.AuditType(); } return lastConfiguration; } set { lastConfiguration = value; } }

        /// <summary>
        /// Gets and sets custom registry keys of the latest session.
        /// </summary>
        public Collection<string> LastCustomRegistryKeys { get { if (lastCustomRegistryKeys == null) { lastCustomRegistryKeys = new Collection<string>(); } return lastCustomRegistryKeys; } }

        /// <summary>
        /// Name of monitoring plan item that initiated data collection session 
        /// </summary>
        public string MonitoringPlanItemName { get; set; }

        /// <summary>
        /// Mode of monitoring plan item that initiated data collection session 
        /// </summary>
        public string MonitoringPlanItemType { get; set; }

		/// <summary>
		/// Assigning null is stored as is, unlike the list properties above.
		/// </summary>
		public SessionPosition Position { get { return position; } set { position = value; } }
		
		#region IConverter Members

		public System.Collections.Generic.ICollection<Type> CanConvertFrom()
		{
			// No older types are offered, so this session type never converts from another
			// version.
			return new List<Type>();
		}

		public object ConvertFrom(object config)
		{
			// Always throws, since CanConvertFrom offers no source types.
			throw new NotSupportedException();
		}

		#endregion
	}
}
