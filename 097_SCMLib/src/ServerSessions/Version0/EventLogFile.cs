/*
 * Holds one event log file entry of a version 0 session: the file name, server, log name and an
 * integer file type. A private parameterless constructor lets XmlSerializer create it.
 */
using System;

namespace SCMLib.ServerSessions.Version0
{
    [Serializable]
    public class EventLogFile
    {
        // For XmlSerializer: the old session files list these.
        private EventLogFile() { }

        /// <summary>
        /// Every property is copied from the arguments as given, and none is checked.
        /// </summary>
        public EventLogFile(string fileName, string serverName, string logName, int fileType)
        {
            FileName = fileName;
            ServerName = serverName;
            LogName = logName;
            FileType = fileType;
        }

        public const int V0 = 0;
        public const int V1 = 1;

        public int FileType { get; set; }
        public string ServerName { get; set; }
        public string LogName { get; set; }
        public string FileName { get; set; }
    }
}
