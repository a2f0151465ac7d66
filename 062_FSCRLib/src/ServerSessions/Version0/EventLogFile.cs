/*
 * Pairs an event log file name with its server. ServerSession.FindEventLogsByServerName selects
 * entries by ServerName.
 */
using System;

namespace FSCRLib.ServerSessions.Version0
{
    [Serializable]
    public class EventLogFile
    {
        private string serverName;
        private string fileName;

        /// <summary>
        /// Values are assigned through the properties and stored as given, including null.
        /// </summary>
        public EventLogFile(string fileName, string serverName)
        {
            FileName = fileName;
            ServerName = serverName;
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
    }
}
