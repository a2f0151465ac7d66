using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// This class represents an Event Log XML file saved on a server, which can be returned to the client.
    /// </summary>
    [Serializable]
    public class EventLogFile
    {
        /// <summary>
        /// Values that FileType may take; nothing here checks that a given value is one of them.
        /// </summary>
        public const int V0 = 0;
        public const int V1 = 1;
        public const int V2 = 2;

        /// <summary>
        /// Tells the client how to read the file contents; see the V constants.
        /// </summary>
        private int fileType;
        private string serverName;
        private string logName;
        private string fileName;

        // For XmlSerializer: the session files list these.
        private EventLogFile() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileName">A name of a file where the local Event Log was saved</param>
        /// <param name="serverName">A full name of a server, from which the processing was requested</param>
        /// <param name="logName">The local Event Log name on the server of the <paramref name="serverName"/></param>
        /// <param name="fileType">A type of the file</param>
        public EventLogFile(string fileName, string serverName, string logName, int fileType)
        {
            // Assigned through the public setters, which just store the values, the same as
            // assigning the fields directly.
            FileName = fileName;
            ServerName = serverName;
            // This is the log name on the server named by serverName, not on the client.
            this.logName = logName;
            this.fileType = fileType;
        }

        /// <summary>
        /// A type of the file. Allows the Client to define&interpret correctly the contents of the file.
        /// </summary>
        public int FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }

        /// <summary>
        /// A full name of a server, from which the processing was requested.
        /// </summary>
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        /// <summary>
        /// The local Event Log name on the server of the <paramref name="serverName"/>.
        /// </summary>
        public string LogName
        {
            get { return logName; }
            set { logName = value; }
        }

        /// <summary>
        /// A name of a file where the local Event Log was saved.
        /// Server changes the file name after it saves the file locally.
        /// It creates a unique name to avoid name conflicts.
        /// Client uses this filename to get contents of the file.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The record number and time of the first and last events the file holds.
        /// </summary>
        public ulong FirstEventNumber { get; set; }

        public DateTime FirstEventTime { get; set; }

        public ulong LastEventNumber { get; set; }

        public DateTime LastEventTime { get; set; }
    }
}
