/*
 * Records one data-collection session for a single server: the server node, edition, tool version,
 * start and end times, agent and processing flags, and collections that name the snapshot,
 * changes, event-log and error files along with share data. Helper methods build file names from
 * the start time, filter and format error lists, look up event logs and last-event positions, and
 * check whether chosen share paths cover every server share. As an IConverter, ConvertFrom builds
 * this session from a Version1 session by copying its collections and rebuilding nodes, shares,
 * paths and volume data through private Convert overloads. Before serialization,
 * OnSerializingMethod re-wraps each collection in a fresh List-backed Collection.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Text;
using System.Security.AccessControl;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FSCRLib.ServerAnalysis;
using FSCRLib.DataCollectors.EventLog;
using FSCRLib.TaskInfo;
using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.ShareAnalysis;
using FSCRLib.ConfigVersion;

namespace FSCRLib.ServerSessions.Version2
{
    /// <summary>
    /// Describes one UserPath data collection session from one server.<br/>
    /// Updated in Version 2: Added Agent-related properties, terminology change<br/>
    /// </summary>
    [Serializable()]
    public class ServerSession : IConverter
    {
        /// <summary>
        /// Parameterless constructor used by ConvertFrom and by XML serialization, which needs one.
        /// Field initializers still run, so every collection starts empty and startTime is the
        /// current UTC time.
        /// </summary>
        public ServerSession() { }

        /// <summary>
        /// Constructor to be used when a new session starts
        /// </summary>
        /// <param name="node">Server node of session</param>
        /// <param name="edition">Edition name</param>
        /// <param name="version">Tool version</param>
        public ServerSession(BaseNode node, EditionType edition, Version version)
        {
            // The node is stored by reference, so later changes to the caller's node show up in
            // this session and in ServerName.
            this.node = node;
            this.edition = edition;
            this.version = version;
        }

        /// <summary>
        /// Runs before each runtime serialization. It replaces every non-null collection with a new
        /// Collection over a List copy of its items, so the serialized collections wrap a plain
        /// List rather than whatever list a collection wrapped before, such as one passed to the
        /// EventLogPosition setter. Null collections are left null.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (eventLogPosition != null)
            {
                // new List copies the item references and the Collection wraps that new list, so
                // the items themselves stay shared.
                eventLogPosition = new Collection<LastEventInfo>(new List<LastEventInfo>(eventLogPosition));
            }

            if (fileSystemSnapshots != null)
            {
                fileSystemSnapshots = new Collection<FileSystemSnapshotFile>(new List<FileSystemSnapshotFile>(fileSystemSnapshots));
            }

            if (adUsersSnapshots != null)
            {
                adUsersSnapshots = new Collection<string>(new List<string>(adUsersSnapshots));
            }

            if (changes != null)
            {
                changes = new Collection<ChangesFile>(new List<ChangesFile>(changes));
            }

            if (eventLogs != null)
            {
                eventLogs = new Collection<EventLogFile>(new List<EventLogFile>(eventLogs));
            }

            if (errorFiles != null)
            {
                errorFiles = new Collection<string>(new List<string>(errorFiles));
            }

            if (errors != null)
            {
                errors = new Collection<Error>(new List<Error>(errors));
            }

            if (serverShares != null)
            {
                serverShares = new Collection<ShareInfo>(new List<ShareInfo>(serverShares));
            }

            if (sharePaths != null)
            {
                sharePaths = new Collection<SharePath>(new List<SharePath>(sharePaths));
            }

            if (subSessions != null)
            {
                subSessions = new Collection<string>(new List<string>(subSessions));
            }
        }


        /// <summary>
        /// Version of scanner with which this session was acquired.
        /// </summary>
        /// <value>The version.</value>
        public EditionType Edition
        {
            // Returns the edition stored at construction or set later, for example by ConvertFrom
            // copying it from an older session.
            get
            {
                return this.edition;
            }
            set
            {
                this.edition = value;
            }
        }
        /// <summary>
        /// Version of scanner with which this session was acquired.
        /// </summary>
        /// <value>The version.</value>
        [XmlIgnore()]
        public Version Version
        {
            // Version is excluded from XML output because VersionString carries it as text.
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// Text form of Version for XML serialization. A null version reads as null, but writing
        /// null stores new Version(), which is 0.0, so a null value does not round-trip back to
        /// null.
        /// </summary>
        public string VersionString
        {
            get { return version != null ? version.ToString() : null; }
            set
            {
                if (value != null)
                {
                    version = new Version(value);
                }
                else
                {
                    version = new Version();
                }
            }
        }


        public string ServerName
        {
            get
            {
                // Returns null unless a node and its ServerData are both present, so callers must
                // handle a session with no node attached.
                if (node != null && node.ServerData != null)
                {
                    return node.ServerData.ServerName;
                }

                return null;
            }
        }

        /// <summary>
        /// Server node with which this session is associated.
        /// </summary>
        /// <value>Server node.</value>
        public BaseNode Node
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }


        /// <summary>
        /// Security event log last event information for all servers that belongs to this session
        /// </summary>
        /// <value>The event log position.</value>
        public Collection<LastEventInfo> EventLogPosition
        {
            get
            {
                return eventLogPosition;
            }
            set
            {
                eventLogPosition = value;
            }
        }
        /// <summary>
        /// Gets the event log position.
        /// </summary>
        /// <param name="logName">Name of the log.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <returns></returns>
        public LastEventInfo GetEventLogPosition(string logName, string serverName)
        {
            // Returns the first entry whose log name and server name both match, each compared
            // ordinally and ignoring case.
            LastEventInfo ei;
            foreach (LastEventInfo eventLogInfo in eventLogPosition)
            {
                if (StringComparer.OrdinalIgnoreCase.Equals(eventLogInfo.LogName, logName))
                {
                    ei = eventLogInfo;
                    // An entry that matches only the log name is skipped, and the search continues
                    // with the next entry.
                    if (StringComparer.OrdinalIgnoreCase.Equals(ei.ServerName, serverName))
                    {
                        return ei;
                    }
                }
            }
            // When nothing matches, including when the collection is empty, it returns a fresh
            // initial position for this log and server instead of null. Nothing is added to
            // EventLogPosition.
            return LastEventInfo.GetInitialEventInfo(logName, serverName);
        }
        /// <summary>
        /// File system snapshot Files of all servers that belongs to this session.
        /// </summary>
        /// <value>File system snapshot files collection.</value>
        public Collection<FileSystemSnapshotFile> FileSystemSnapshots
        {
            get
            {
                return fileSystemSnapshots;
            }
        }
        /// <summary>
        /// Ad users snapshot Files of all servers that belongs to this session.
        /// </summary>
        public Collection<string> AdUsersSnapshots
        {
            get
            {
                return adUsersSnapshots;
            }
        }
        /// <summary>
        /// File system changes Files of all servers that belongs to this session.
        /// </summary>
        /// <value>File system changes collection.</value>
        public Collection<ChangesFile> Changes
        {
            get
            {
                return changes;
            }
        }
        /// <summary>
        /// Event Log Files of all servers that belongs to this session.
        /// </summary>
        /// <value>Event Log files collection.</value>
        public Collection<EventLogFile> EventLogs
        {
            get
            {
                return eventLogs;
            }
        }
        /// <summary>
        /// Files that contain list of objects that was not analysed or processed because of errors.
        /// </summary>
        /// <value>Error files collection.</value>
        public Collection<string> ErrorFiles
        {
            get
            {
                return errorFiles;
            }
        }
        /// <summary>
        /// Errors that was occured during scanning.
        /// </summary>
        /// <value>Errors collection.</value>
        public Collection<Error> Errors
        {
            get
            {
                return errors;
            }
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }
        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                endTime = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is closed.
        /// </summary>
        /// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
        public bool IsClosed
        {
            get
            {
                return isClosed;
            }
            set
            {
                isClosed = value;
            }
        }
        /// <summary>
        /// Gets or sets the dispatcher id.
        /// </summary>
        /// <value>The dispatcher id.</value>
        public Guid AgentPersistentStorage
        {
            get
            {
                return agentPersistentStorage;
            }
            set
            {
                agentPersistentStorage = value;
            }
        }
        /// <summary>
        /// Gets or sets the last dispatcher use.
        /// </summary>
        /// <value>The last dispatcher use.</value>
        public bool LastAgentUse
        {
            get
            {
                return lastAgentUse;
            }
            set
            {
                lastAgentUse = value;
            }
        }
        /// <summary>
        /// Gets or sets the last proc mode.
        /// </summary>
        /// <value>The last proc mode.</value>
        public ProcessingMode LastProcMode
        {
            get
            {
                return lastProcMode;
            }
            set
            {
                lastProcMode = value;
            }
        }

        /// <summary>
        /// Name of session with current extension.
        /// </summary>
        /// <value>Name of serialized session file.</value>
        public string FileName
        {
            get
            {
                // The name depends only on startTime, so changing StartTime changes FileName, and
                // two sessions with the same start time get the same name.
                string result = FSSnapFunctions.GetSnapshotFileNameWOExt(this.startTime) + Globals.SessionFileExtension;
                return result;
            }
        }

        public Collection<ShareInfo> ServerShares
        {
            get
            {
                return this.serverShares;
            }
        }

        public Collection<SharePath> SharePaths
        {
            get
            {
                return this.sharePaths;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to collect all server shares
        /// </summary>
        public bool CollectAllServerShares
        {
            get
            {
                return this.collectAllServerShares;
            }
            set
            {
                this.collectAllServerShares = value;
            }
        }

        /// <summary>
        /// Gets the session sub session directories.
        /// </summary>
        /// <value>The sub sessions.</value>
        public Collection<string> SubSessionDirs
        {
            get { return subSessions; }
        }

        #region Private fields

        /// <summary>
        /// Backing fields. Collection fields start empty for both constructors, and ConvertFrom and
        /// SetDiscoveryData refill or replace them.
        /// </summary>
        private EditionType edition;
        private Version version;
        private BaseNode node;
        private Collection<LastEventInfo> eventLogPosition = new Collection<LastEventInfo>();
        private Collection<string> adUsersSnapshots = new Collection<string>();
        private Collection<FileSystemSnapshotFile> fileSystemSnapshots = new Collection<FileSystemSnapshotFile>();
        private Collection<ChangesFile> changes = new Collection<ChangesFile>();
        private Collection<EventLogFile> eventLogs = new Collection<EventLogFile>();
        private Collection<string> errorFiles = new Collection<string>();
        private Collection<Error> errors = new Collection<Error>();
        /// <summary>
        /// Defaults to construction time in UTC, and the default constructor relies on this too.
        /// ConvertFrom overwrites it with the old session's start time.
        /// </summary>
        private DateTime startTime = DateTime.UtcNow;
        /// <summary>
        /// DateTime.MaxValue is the default end time until EndTime is set.
        /// </summary>
        private DateTime endTime = DateTime.MaxValue;
        private bool isClosed;
        private Guid agentPersistentStorage;
        private bool lastAgentUse;
        private ProcessingMode lastProcMode;
        private Collection<ShareInfo> serverShares = new Collection<ShareInfo>();
        private Collection<SharePath> sharePaths = new Collection<SharePath>();
        private bool collectAllServerShares;
        /// <summary>
        /// Backing list for SubSessionDirs. ConvertFrom leaves it empty.
        /// </summary>
        private Collection<string> subSessions = new Collection<string>();
        /// <summary>
        /// Stays null until set. The LastConfiguration getter then creates a default value and
        /// caches it.
        /// </summary>
        private Configuration lastConfiguration;

        #endregion

        #region Static methods

        /// <summary>
        /// Same as the static overload with this session's StartTime.
        /// </summary>
        public string GenerateChangesFileName(EditionType edition)
        {
            return GenerateChangesFileName(StartTime, edition);
        }
        public static string GenerateChangesFileName(DateTime date, EditionType edition)
        {
            // The base name comes from the date and the extension from the edition, so the same
            // date gives different names for different editions.
            string result = FSSnapFunctions.GetSnapshotFileNameWOExt(date) + Globals.ChangesFileExtension(edition);
            return result;
        }
        /// <summary>
        /// Generates the name of the logon file.
        /// </summary>
        /// <returns></returns>
        public string GenerateLogonFileName()
        {
            // Gives the same result as GenerateChangesFileName(StartTime, EditionType.LogSensors).
            string result = FSSnapFunctions.GetSnapshotFileNameWOExt(StartTime) + Globals.ChangesFileExtension(EditionType.LogSensors);
            return result;
        }
        /// <summary>
        /// Generates the name of the logon file.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static string GenerateLogonFileName(DateTime date)
        {
            // Static form that takes any date, with the same LogSensors extension as the instance
            // method.
            string result = FSSnapFunctions.GetSnapshotFileNameWOExt(date) + Globals.ChangesFileExtension(EditionType.LogSensors);
            return result;
        }


        /// <summary>
        /// Returns exactly the text of GetSessionErrorText for the same list.
        /// </summary>
        public string GetWarningText(ICollection<Error> errList)
        {
            string result = GetSessionErrorText(errList);
            return result;
        }
        /// <summary>
        /// Gets the session error text.
        /// </summary>
        /// <param name="errList">The error list.</param>
        /// <returns></returns>
        public string GetSessionErrorText(ICollection<Error> errList)
        {
            // Sorts a copy, so the caller's collection keeps its order. A null errList makes the
            // List constructor throw ArgumentNullException.
            List<Error> sl = new List<Error>(errList);
            // ErrorComparer decides the order of lines in the text.
            sl.Sort(new ErrorComparer());
            StringBuilder result = new StringBuilder();

            // Each error's ToString() becomes one line, so an empty list gives an empty string.
            foreach (Error se in sl)
            {
                result.AppendLine(se.ToString());
            }

            return result.ToString();
        }
        /// <summary>
        /// Gets the errors of type <typeparamref name="T"/> from the specified enumerable.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list of <see cref="Error"/>'s.</param>
        /// <returns></returns>
        public static ICollection<T> GetErrorsOfType<T>(IEnumerable<Error> list) where T : Error
        {
            // Like the other static filters, this returns a new list and leaves the input
            // unchanged.
            if (list == null) throw new ArgumentNullException("list");

            List<T> result = new List<T>();
            foreach (Error sh in list)
            {
                // Compares exact runtime types, so an instance of a subclass of T is not included.
                if (sh.GetType() == typeof(T))
                {
                    // Each match is cast to T and passed through FSCRLib.Funcs.DeepCopy before it
                    // is added.
                    result.Add(FSCRLib.Funcs.DeepCopy((T)sh));
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the errors whose type differs from the specified type.
        /// </summary>
        /// <param name="list">The list of <see cref="Error"/>'s.</param>
        /// <param name="t">The type to exclude.</param>
        /// <returns></returns>
        public static ICollection<Error> GetErrorsNotOfType(IEnumerable<Error> list, Type t)
        {
            if (list == null) throw new ArgumentNullException("list");

            List<Error> result = new List<Error>();
            foreach (Error sh in list)
            {
                // Exact type test: only errors whose runtime type is exactly t are dropped, and
                // subclasses of t are kept.
                if (sh.GetType() != t)
                {
                    result.Add(FSCRLib.Funcs.DeepCopy(sh));
                }
            }
            return result;
        }
       
        /// <summary>
        /// Gets the errors with the specified severity.
        /// </summary>
        /// <param name="list">The list of <see cref="Error"/>'s.</param>
        /// <param name="severity">The severity level.</param>
        /// <returns></returns>
        public static ICollection<Error> GetErrorsWithSeverity(IEnumerable<Error> list, SeverityLevel severity)
        {
            if (list == null) throw new ArgumentNullException("list");

            List<Error> result = new List<Error>();
            foreach (Error sh in list)
            {
                // Keeps only errors whose Severity equals the requested level exactly, not levels
                // above or below it.
                if (sh.Severity == severity)
                {
                    result.Add(FSCRLib.Funcs.DeepCopy(sh));
                }
            }
            return result;
        }
        /// <summary>
        /// Finds the event logs by name of server.
        /// </summary>
        /// <param name="serverName">Name of server.</param>
        /// <returns></returns>
        public ICollection<EventLogFile> FindEventLogsByServerName(string serverName)
        {
            // Unlike the error filters, this returns the same EventLogFile objects held in
            // EventLogs, not copies.
            List<EventLogFile> result = new List<EventLogFile>();
            foreach (EventLogFile el in this.EventLogs)
            {
                // Ordinal comparison that ignores case. A null serverName matches only entries
                // whose ServerName is also null.
                if (string.Equals(el.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(el);
                }
            }
            return result;
        }
        /// <summary>
        /// True when every server share matches the Share of at least one path in userSharesPaths
        /// by CompareByUncPath. An empty serverShares gives true.
        /// </summary>
        public static bool UserSharesContainsAllServerShares(IEnumerable<ShareInfo> serverShares, IEnumerable<SharePath> userSharesPaths)
        {
            if (serverShares == null) throw new ArgumentNullException("serverShares");
            if (userSharesPaths == null) throw new ArgumentNullException("userShares");

            foreach (ShareInfo si in serverShares)
            {
                bool contains = false;
                // Scans every user path for each server share. For example, server shares A and B
                // with user paths only on A: A matches, B matches nothing, and the method returns
                // false.
                foreach (SharePath sp in userSharesPaths)
                {
                    if (si.CompareByUncPath(sp.Share))
                    {
                        contains = true;
                    }
                }
                // Returns false at the first server share that no user path covers.
                if (!contains)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion



        /// <summary>
        /// Sets the discovery data.
        /// </summary>
        /// <param name="dd">The dd.</param>
        public void SetDiscoveryData(FSCRLib.Impl.DiscoveryData dd)
        {
            // Takes the node by reference and copies the share-path list. ServerShares is not
            // changed.
            if (dd == null) throw new ArgumentNullException("dd");
            this.node = dd.Node;
            this.collectAllServerShares = dd.CollectAllServerShares;
            // Copies the paths into a new list, so later changes to dd.SharePaths do not affect
            // this session.
            this.sharePaths = new Collection<SharePath>(new List<SharePath>(dd.SharePaths));
        }
        /// <summary>
        /// Gets the discovery data.
        /// </summary>
        /// <returns></returns>
        public FSCRLib.Impl.DiscoveryData GetDiscoveryData()
        {
            // Passes this session's own sharePaths collection and node, not copies of them.
            FSCRLib.Impl.DiscoveryData result = new FSCRLib.Impl.DiscoveryData(this.node, this.sharePaths);
            return result;
        }


        /// <summary>
        /// Never returns null. A session whose value was never set, such as one built by
        /// ConvertFrom, gets a default configuration.
        /// </summary>
        public Configuration LastConfiguration 
        {
            get
            {
                // The default is created once and kept in the field, so later reads return the
                // same instance.
                if (lastConfiguration == null)
                {
                    //Create the default configuration in case versin 1.0 (XE3) session
                    lastConfiguration = new Configuration(ReportOptions.None, false);

                }

                return lastConfiguration;
            }
            set
            {
                lastConfiguration = value;
            }
        }

       

        #region IConverter Members

        public ICollection<Type> CanConvertFrom()
        {
            // Only the Version1 session type is accepted, and ConvertFrom checks for exactly this
            // type.
            return new Type[] { typeof(FSCRLib.ServerSessions.Version1.ServerSession) };
        }

        /// <summary>
        /// Builds a new session from a Version1 session. Most collections are copied item by item,
        /// while nodes, shares and paths are rebuilt through the Convert overloads.
        /// EventLogPosition and SubSessionDirs stay empty, and LastConfiguration is left unset.
        /// </summary>
        public object ConvertFrom(object config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Exact type check, so a subclass of the Version1 session is rejected with
            // ArgumentOutOfRangeException.
            if (config.GetType() != typeof(FSCRLib.ServerSessions.Version1.ServerSession))
            {
                throw new ArgumentOutOfRangeException(Funcs.Formatter("Can not convert {0} to {1}.$", config.GetType()));
            }

            ServerSession result;
            FSCRLib.ServerSessions.Version1.ServerSession oldSession = (FSCRLib.ServerSessions.Version1.ServerSession)config;
            // The default constructor sets StartTime to now, but it is overwritten below with the
            // old value.
            result = new ServerSession();
            // Each collection is cleared, then filled with the old session's items, which are
            // added by reference.
            result.AdUsersSnapshots.Clear();
            foreach (string adusersnapshot in oldSession.AdUsersSnapshots)
            {
                result.AdUsersSnapshots.Add(adusersnapshot);
            }
            result.Changes.Clear();
            foreach (ChangesFile changefile in oldSession.Changes)
            {
                result.Changes.Add(changefile);
            }
            result.CollectAllServerShares = oldSession.CollectAllServerShares;
            result.Edition = oldSession.Edition;

            result.EndTime = oldSession.EndTime;
            result.ErrorFiles.Clear();
            foreach (var errfile in oldSession.ErrorFiles)
            {
                result.ErrorFiles.Add(errfile);
            }
            result.Errors.Clear();
            foreach (var err in oldSession.Errors)
            {
                result.Errors.Add(err);
            }
            result.EventLogs.Clear();
            // Old event log entries are rebuilt as the current EventLogFile type, and the log name
            // is worked out from the file name.
            foreach (FSCRLib.ServerSessions.Version0.EventLogFile oldEventLog in oldSession.EventLogs)
            {
                // Drops the server name plus one separator character. For example, server "SRV1"
                // and file "SRV1_System_Security.evt" leave "System_Security.evt".
                string logName = oldEventLog.FileName.Remove(0, oldEventLog.ServerName.Length + 1);
                // Keeps the text before "_Security", which gives "System" in that example. A name
                // without "_Security" makes IndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException.
                logName = logName.Substring(0, logName.IndexOf("_Security", StringComparison.OrdinalIgnoreCase));
                EventLogFile el = new EventLogFile(oldEventLog.FileName, oldEventLog.ServerName, logName, 0);
                result.EventLogs.Add(el);
            }
            result.FileSystemSnapshots.Clear();
            foreach (FileSystemSnapshotFile filesystemsnapshot in oldSession.FileSystemSnapshots)
            {
                result.FileSystemSnapshots.Add(filesystemsnapshot);
            }
            // Starts with an empty node, then replaces it with the converted old Node when there
            // is one.
            result.Node = new BaseNode();
            if (oldSession.Node != null)
            {
                result.Node = Convert(oldSession.Node);
            }
            // Any entry in NodeList whose server name matches the old session's ServerName,
            // ignoring case, replaces the node chosen above. If several match, the last one wins.
            foreach (FSCRLib.ServerSessions.Version1.ServerAnalysis.BaseNode node in oldSession.NodeList)
            {
                if (StringComparer.OrdinalIgnoreCase.Equals(node.ServerData.ServerName, oldSession.ServerName))
                {
                    result.Node = Convert(node);
                }
            }
            result.ServerShares.Clear();
            // Server shares and share paths are rebuilt as current types, not copied by reference.
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.ShareInfo oldServerShare in oldSession.ServerShares)
            {
                result.serverShares.Add(Convert(oldServerShare));
            }

            result.sharePaths.Clear();
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.SharePath oldSharePath in oldSession.SharePaths)
            {
                result.sharePaths.Add(Convert(oldSharePath));
            }
            result.StartTime = oldSession.StartTime;
            result.Version = oldSession.Version;

            // A converted session is always marked closed, with no agent storage id, agent use
            // turned off and Snapshots processing mode.
            result.isClosed = true;
            result.AgentPersistentStorage = Guid.Empty;
            result.lastAgentUse = false;
            result.lastProcMode = ProcessingMode.Snapshots;


            return result;
        }

        /// <summary>
        /// Builds a current ShareLink. The old single CurrentTarget becomes the one item in
        /// CurrentTargets, and every PossibleTarget is converted.
        /// </summary>
        private ShareLink Convert(FSCRLib.ServerSessions.Version1.ShareAnalysis.ShareLink oldShareLink)
        {
            ShareLink newShareLink = new ShareLink(Convert(oldShareLink.SharePath));
            newShareLink.CurrentTargets.Add(Convert(oldShareLink.CurrentTarget));
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.SharePath oldSp in oldShareLink.PossibleTargets)
            {
                newShareLink.PossibleTargets.Add(Convert(oldSp));
            }

            return newShareLink;
        }


        /// <summary>
        /// Wraps the converted ShareInfo in a new SharePath and copies PathOnShare unchanged.
        /// </summary>
        private SharePath Convert(FSCRLib.ServerSessions.Version1.ShareAnalysis.SharePath oldSharPath)
        {
            FSCRLib.ServerSessions.Version1.ShareAnalysis.SharePath osp = oldSharPath;
            SharePath sp = new SharePath(Convert(osp.Share));
            sp.PathOnShare = osp.PathOnShare;
            return sp;
        }

        /// <summary>
        /// Builds a current ShareInfo around the converted node. Name, server, local path and user
        /// limit are copied as they are, and permissions are parsed from the old SDDL string.
        /// </summary>
        private ShareInfo Convert(FSCRLib.ServerSessions.Version1.ShareAnalysis.ShareInfo oldShareInfo)
        {
            FSCRLib.ServerSessions.Version1.ShareAnalysis.ShareInfo osi = oldShareInfo;
            // Converting the share's node goes through the BaseNode overload, which returns null
            // for a null node.
            ShareInfo si = new ShareInfo(Convert(osi.Node));
            si.LocalPath = osi.LocalPath;
            si.ShareName = oldShareInfo.ShareName;
            si.ServerName = oldShareInfo.ServerName;
            si.SharePermissions = Convert(oldShareInfo.SharePermissionsSddl);
            si.UserLimit = oldShareInfo.UserLimit;
            return si;
        }

        /// <summary>
        /// Turns the old permission SDDL string into a DirectorySecurity. A null string gives null
        /// permissions.
        /// </summary>
        private FileSystemSecurity Convert(string oldSharePermissionsSddl)
        {
            if (oldSharePermissionsSddl != null)
            {
                DirectorySecurity ds = new DirectorySecurity();
                try
                {
                    // Only the Access section, the DACL, is read from the SDDL, so any owner,
                    // group or audit parts in the string are not applied.
                    ds.SetSecurityDescriptorSddlForm(oldSharePermissionsSddl, AccessControlSections.Access);
                }
                catch (System.Exception ex)
                {
                    // On a parse failure the string and exception are traced, and the empty SDDL
                    // form is applied instead.
                    Tracer.TraceFormatInfo("SharePermissionsSddl, StringSecurityDescriptor [{0}] cannot be converted to FileSystemSecurity property, exception [{1}]", oldSharePermissionsSddl, ex);
                    ds.SetSecurityDescriptorSddlForm(string.Empty, AccessControlSections.Access);
                }
                return ds;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a local path around the converted node and copies the server name and path on
        /// server.
        /// </summary>
        private LocalPath Convert(FSCRLib.ServerSessions.Version1.ShareAnalysis.LocalPath oldLocaPath)
        {
            FSCRLib.ServerSessions.Version1.ShareAnalysis.LocalPath olp = oldLocaPath;
            LocalPath lp = new LocalPath(Convert(olp.Node));
            lp.ServerName = olp.ServerName;
            lp.PathOnServer = oldLocaPath.PathOnServer;
            return lp;
        }

        /// <summary>
        /// Converts the link's local path, its current target and each possible target through the
        /// LocalPath overload.
        /// </summary>
        private PathLink Convert(FSCRLib.ServerSessions.Version1.ShareAnalysis.PathLink oldPathLink)
        {
            PathLink newPathLink = new PathLink(Convert(oldPathLink.LocalPath));
            newPathLink.CurrentTarget = Convert(oldPathLink.CurrentTarget);
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.LocalPath olp in oldPathLink.PossibleTargets)
            {
                newPathLink.PossibleTargets.Add(Convert(olp));
            }
            return newPathLink;

        }

        /// <summary>
        /// Starts from an empty VolumeData and converts every old path link into it.
        /// </summary>
        private VolumeData Convert(FSCRLib.ServerSessions.Version1.ServerAnalysis.VolumeData oldVolumeData)
        {
            VolumeData newVolumeData = new VolumeData();
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.PathLink oldpl in oldVolumeData.PathLinks)
            {
                newVolumeData.PathLinks.Add(Convert(oldpl));
            }
            // The volume map is built only when the old data has one. Otherwise VolumesMap is left
            // as the new VolumeData sets it.
            if (oldVolumeData.VolumesMap != null)
            {
                newVolumeData.VolumesMap =  new FSCRLib.VolumeManagement.VolumesMap();

                // Builds a new VolumeInfo for each old entry, copying the device GUID name, device
                // name, drive letter, symbolic links and mount points.
                foreach (var oldvi in oldVolumeData.VolumesMap.VolumesList)
                {
                    FSCRLib.VolumeManagement.VolumeInfo newvi = new FSCRLib.VolumeManagement.VolumeInfo();

                    newvi.DeviceGuidName = oldvi.DeviceGuidName;
                    newvi.DeviceName = oldvi.DeviceName;
                    newvi.DriveLetter = oldvi.DriveLetter;
                    newvi.AddSymLinkRange(oldvi.SymLinks);
                    newvi.AddMountPointRange(oldvi.MountPoints);
                }
            }
            return newVolumeData;
        }



        /// <summary>
        /// Rebuilds a node in the current types. ServerData is carried over by reference, while
        /// ShareData and VolumeData are rebuilt.
        /// </summary>
        private BaseNode Convert(FSCRLib.ServerSessions.Version1.ServerAnalysis.BaseNode oldBaseNode)
        {
            // Returns null for a null node, which lets ShareInfo and LocalPath conversion accept
            // shares and paths with no node.
            if (oldBaseNode == null)
                return null;

            BaseNode newNode = new BaseNode();
            newNode.ServerData = oldBaseNode.ServerData;
            // Share data starts empty, then gets converted share links and share infos from the
            // old node's ShareData.
            newNode.ShareData = new FSCRLib.ShareAnalysis.ShareData();
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.ShareLink oldShareLink in oldBaseNode.ShareData.ShareLinks)
            {
                newNode.ShareData.ShareLinks.Add(Convert(oldShareLink));
            }
            foreach (FSCRLib.ServerSessions.Version1.ShareAnalysis.ShareInfo oldsi in oldBaseNode.ShareData.Info)
            {
                newNode.ShareData.Info.Add(Convert(oldsi));
            }
            // Defaults to empty volume data so the node always has one, and replaces it with the
            // converted data when the old node has any.
            newNode.VolumeData = new FSCRLib.ServerAnalysis.VolumeData();
            if (oldBaseNode.VolumeData != null)
            {
                newNode.VolumeData = Convert(oldBaseNode.VolumeData);
            }

            return newNode;
        }



        #endregion
    }
}
