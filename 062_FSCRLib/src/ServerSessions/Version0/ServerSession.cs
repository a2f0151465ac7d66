/*
 * Version0 root of a server session file, which ServerSessionLoader registers with its own
 * XmlSerializer. It records the edition, the server, lists of snapshot, changes, event log and
 * error files, collected errors, share information, analysed nodes, and start and end times. The
 * collections are get-only and pre-created, so deserialization and callers add into them. It
 * implements IConverter but declares no source types, and ConvertFrom throws.
 */
using System;
using System.Collections.Generic;

using FSCRLib.ServerSessions.Version0.ServerAnalysis;
using FSCRLib.ConfigVersion;

namespace FSCRLib.ServerSessions.Version0
{
    [Serializable]
    public class ServerSession : IConverter
    {
        private EditionType edition;
        private String serverName;
        private Boolean collectAllServerShares;

        private List<String> adUsersSnapshots = new List<String>();
        private List<FileSystemSnapshotFile> fileSystemSnapshots = new List<FileSystemSnapshotFile>();
        private List<ChangesFile> changes = new List<ChangesFile>();
        private List<EventLogFile> eventLogs = new List<EventLogFile>();
        private List<String> errorFiles = new List<String>();
        private List<Error> errors = new List<Error>();
        /// <summary>
        /// Start defaults to the UTC time the object is created; deserialization replaces it when
        /// the file supplies a value.
        /// </summary>
        private DateTime startTime = DateTime.UtcNow;
        /// <summary>
        /// The end stays at MaxValue unless it is set, so an unset end compares later than any real
        /// time.
        /// </summary>
        private DateTime endTime = DateTime.MaxValue;

        private List<Version1.ShareAnalysis.ShareInfo> serverShares = new List<Version1.ShareAnalysis.ShareInfo>();
        private List<Version1.ShareAnalysis.SharePath> sharePaths = new List<Version1.ShareAnalysis.SharePath>();
        private List<Node> nodeList = new List<Node>();

        public ServerSession()
        { }

        public EditionType Edition
        {
            get { return edition; }
            set { edition = value; }
        }
        public String ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public List<FileSystemSnapshotFile> FileSystemSnapshots
        {
            get { return fileSystemSnapshots; }
        }
        public List<String> AdUsersSnapshots
        {
            get { return adUsersSnapshots; }
        }
        public List<ChangesFile> Changes
        {
            get { return changes; }
        }
        public List<EventLogFile> EventLogs
        {
            get { return eventLogs; }
        }
        public List<String> ErrorFiles
        {
            get { return errorFiles; }
        }
        public List<Error> Errors
        {
            get { return errors; }
        }

        public DateTime StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }
        public DateTime EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }
        public String FileName
        {
            get
            {
                // The name is derived from StartTime alone, so it changes if StartTime is
                // reassigned. It has no setter, so XmlSerializer does not write it.
                return FSSnapFunctions.GetSnapshotFileNameWOExt(startTime) + Globals.SessionFileExtension;

            }
        }

        public List<Version1.ShareAnalysis.ShareInfo> ServerShares
        {
            get { return serverShares; }
        }
        public List<Version1.ShareAnalysis.SharePath> SharePaths
        {
            get { return sharePaths; }
        }
        public List<Node> NodeList
        {
            get { return nodeList; }
        }
        public Boolean CollectAllServerShares
        {
            get { return collectAllServerShares; }
            set { this.collectAllServerShares = value; }
        }

        /// <summary>
        /// This is a linear scan that returns a new list, empty when nothing matches. The ordinal
        /// case-insensitive comparison makes "SRV1" match "srv1", and a null serverName matches
        /// only entries whose ServerName is null.
        /// </summary>
        public ICollection<EventLogFile> FindEventLogsByServerName(String serverName)
        {
            List<EventLogFile> returnCollection = new List<EventLogFile>();
            foreach (EventLogFile ev in EventLogs)
            {
                if (String.Equals(ev.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
                    returnCollection.Add(ev);
            }

            return returnCollection;
        }

        public ICollection<Type> CanConvertFrom()
        {
            // No source types are declared, so ConvertFrom has nothing it is expected to handle.
            return new List<Type>();
        }

        public object ConvertFrom(object config)
        {
            throw new NotImplementedException();
        }
    }
}
