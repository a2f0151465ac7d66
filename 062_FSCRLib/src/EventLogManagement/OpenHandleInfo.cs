/*
 * Read-only description of what EventLogHandle should open: either a named log on a server, or a
 * backup log file whose path is stored in LogName with OpenBackup set.
 */
namespace FSCRLib.EventLogManagement
{
    internal class OpenHandleInfo
    {
        public OpenHandleInfo(string serverName, string logName)
        {
            _servername = serverName;
            _logname = logName;
            _open_backup = false;
        }

        /// <summary>
        /// ServerName stays null here, since backup files are opened locally.
        /// </summary>
        public OpenHandleInfo(string filename)
        {
            _logname = filename;
            _open_backup = true;
        }

        private string _servername;
        public string ServerName { get { return _servername; } }

        private string _logname;
        public string LogName { get { return _logname; } }

        private bool _open_backup;
        public bool OpenBackup { get { return _open_backup; } }

    }
}
