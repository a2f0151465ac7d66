using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// The class DataSaver is used to save data, collected by Ellavan SQL Auditor
    /// in snapshots and history audits folders. 
    /// </summary>
    public class DataSaver
    {
        /// <summary>
        /// Guards SaveSession so concurrent saves cannot interleave the existence checks with the
        /// write of the session file.
        /// </summary>
        private readonly object _lock = new object();
        private readonly IServer _server;
        private readonly string _saveToDir;
        private ServerSession _session;
        private bool _sessionStarted;

        /// <summary>
        /// Create the DataSaver object for one monitored instance. The monitored instance name will be saved to the
        /// session in <see cref="ServerSession.ServerName"/> property. This object constructor creates the directory, 
        /// if it does not exist.
        /// </summary>
        /// <param name="server">The monitored instance object.</param>
        /// <param name="saveToDir">Path to the directory for snapshots and history.</param>
        public DataSaver(IServer server, string saveToDir)
        {
            _server = server;
            _saveToDir = saveToDir;
            // The session starts with only the server name; the file names stay empty until
            // StartSession sets StartTime and a getter fills them in.
            _session = new ServerSession {ServerName = server.Name};
            System.IO.Directory.CreateDirectory(saveToDir);
        }

        public IServer Server => _server;
        public string SaveToDir => _saveToDir;
        /// <summary>
        /// Get the copy of the session object <see cref="ServerSession"/> with data collected so far.
        /// </summary>
        public ServerSession Session => HelpFuncs.DeepCopy(_session);
        /// <summary>
        /// The calculated full file name for session.
        /// </summary>
        public string SessionFullName => Funcs.Combine(SaveToDir, GetSessionName());
        /// <summary>
        /// The calculated file name for snapshot.
        /// </summary>
        public string SnapshotFullName => _sessionStarted ? Funcs.Combine(SaveToDir, GetSnapshotName()) : string.Empty;
        /// <summary>
        /// The calculated file name for history file.
        /// </summary>
        public string HistoryFullName => _sessionStarted ? Funcs.Combine(SaveToDir, GetHistoryName()) : string.Empty;
        /// <summary>
        /// The calculated file name for trace log file.
        /// </summary>
        public string TraceLogFullName => _sessionStarted ? Funcs.Combine(SaveToDir, GetTraceLogName()) : string.Empty;
        /// <summary>
        /// The calculated file name for error file.
        /// </summary>
        public string ErrorFullName => _sessionStarted ? Funcs.Combine(SaveToDir, GetErrorName()) : string.Empty;
        /// <summary>
        /// The calculated file name for triggers file.
        /// </summary>
        public string TriggersFullName => _sessionStarted ? Funcs.Combine(SaveToDir, GetFullTriggersName()) : string.Empty;


        #region session DateTime Funcs

        /// <summary>
        /// Culture identifier (LCID) of the language in which SQL Server system messages are returned (for example, error messages).
        /// </summary>
        public int Lcid
        {
            get => _session.ServerTrace.Lcid;
            set => _session.ServerTrace.Lcid = value;
        }

        /// <summary>
        /// Path to directory, where trace log files are stored.
        /// </summary>
        public string PathToLog
        {
            get => _session.ServerTrace.PathToLog;
            set => _session.ServerTrace.PathToLog = value;
        }

        /// <summary>
        /// Trace log version.
        /// </summary>
        public int TraceLogVersion
        {
            get => _session.ServerTrace.Version;
            set => _session.ServerTrace.Version = value;
        }

        /// <summary>
        /// Holds the UTC time set by StartSession, so every date-based file name below comes from
        /// one instant and matches across files.
        /// </summary>
        private DateTime GetSessionStartTime()
        {
            return _session.StartTime;
        }

        private string GetSessionName()
        {
            return _session.FileName;
        }

        /// <summary>
        /// The file names are worked out lazily on first read after StartSession and then kept in
        /// the session, so later reads return the same name even across midnight. Before
        /// StartSession they return whatever the session holds without assigning anything.
        /// </summary>
        private string GetSnapshotName()
        {
            if (_sessionStarted && string.IsNullOrEmpty(_session.Snapshot))
                _session.Snapshot = SqlSnapshotFunction.ConstructFileName(GetSessionStartTime());
            return _session.Snapshot;
        }

        private string GetHistoryName()
        {
            if (_sessionStarted && string.IsNullOrEmpty(_session.History))
                _session.History = SqlSnapshotFunction.DateUnification(GetSessionStartTime()) + ".adt";
            return _session.History;
        }

        private string GetTraceLogName()
        {
            if (_sessionStarted && string.IsNullOrEmpty(_session.TraceLog))
                _session.TraceLog = SqlSnapshotFunction.DateUnification(GetSessionStartTime()) + ".trc";
            return _session.TraceLog;
        }

        private string GetErrorName()
        {
            // The error file name puts the dump extension between the date part and ".err", so it
            // differs from the other date-based names.
            if (_sessionStarted && string.IsNullOrEmpty(_session.ErrorFile))
                _session.ErrorFile = SqlSnapshotFunction.DateUnification(GetSessionStartTime()) + Globals.DumpFileExt() + ".err";
            return _session.ErrorFile;
        }

        private string GetEventTracesName()
        {
            if (_sessionStarted && string.IsNullOrEmpty(_session.EventTracesFile))
                _session.EventTracesFile = SqlSnapshotFunction.DateUnification(GetSessionStartTime()) + ".csv";
            return _session.EventTracesFile;
        }
        /// <summary>
        /// The calculated file name for event traces file.
        /// </summary>
        private string GetEventTracesFullName()
        {
            return _sessionStarted ? Funcs.Combine(SaveToDir, GetEventTracesName()) : string.Empty;
        }

        private string GetFullTriggersName()
        {
            if (_sessionStarted && string.IsNullOrEmpty(_session.DMLAuditInfo.TriggersFileName))
                _session.DMLAuditInfo.TriggersFileName = SqlSnapshotFunction.DateUnification(GetSessionStartTime()) + ".dat";
            return _session.DMLAuditInfo.TriggersFileName;
        }

        private string GetAuditFileName()
        {
            if (_sessionStarted && string.IsNullOrEmpty(_session.DMLAuditInfo.AuditFileName))
                _session.DMLAuditInfo.AuditFileName = SqlSnapshotFunction.DateUnification(GetSessionStartTime()) + ".atr";
            return _session.DMLAuditInfo.AuditFileName;
        }
        /// <summary>
        /// The calculated file name that contains changes made in DML audit triggers.
        /// </summary>
        private string GetAuditFileFullName()
        {
            return _sessionStarted ? Funcs.Combine(SaveToDir, GetAuditFileName()) : string.Empty;
        }
      
        #endregion
        /// <summary>
        /// Start session and set the session's DateTime property "StartTime"
        /// </summary>
        public void StartSession()
        {
            // A second call does nothing, so StartTime and the file names derived from it stay
            // fixed for the life of the session.
            if (!_sessionStarted)
            {
                // Stored as UTC, the same as EndTime in SaveSession, so start and end can be
                // compared directly.
                _session.StartTime = DateTime.Now.ToUniversalTime();
                _sessionStarted = true;
            }
        }

        #region session existence Funcs
        /// <summary>
        /// Save current session data into file, optionally set the session's DateTime property "EndTime".
        /// </summary>
        /// <remarks>
        /// When the end time is updated, this method also checks for existence of the session files and saves this information to the file.
        /// </remarks>
        /// <param name="updateEndTime">Update session's DateTime property "EndTime".</param>
        public void SaveSession(bool updateEndTime)
        {
            lock (_lock)
            {
                if (updateEndTime)
                {
                    // Clears the name of every session file not present on disk, so the saved
                    // session lists only files that were actually written. This also runs the
                    // getters, so a started session gets all its names assigned before the check.
                    _session.EndTime = DateTime.UtcNow;
                    // Before StartSession the full names are empty, File.Exists returns false for
                    // them, and each name is set to empty.
                    if (!System.IO.File.Exists(SnapshotFullName)) _session.Snapshot = string.Empty;
                    if (!System.IO.File.Exists(HistoryFullName)) _session.History = string.Empty;
                    if (!System.IO.File.Exists(TraceLogFullName)) _session.TraceLog = string.Empty;
                    if (!System.IO.File.Exists(ErrorFullName)) _session.ErrorFile = string.Empty;
                    // The ".dat" suffix is added on top of TriggersFullName, which already ends in
                    // ".dat", so the file checked here is named with ".dat.dat".
                    if (!System.IO.File.Exists(TriggersFullName + ".dat")) _session.DMLAuditInfo.TriggersFileName = string.Empty;
                    if (!System.IO.File.Exists(GetAuditFileFullName())) _session.DMLAuditInfo.AuditFileName = string.Empty;
                    if (!System.IO.File.Exists(GetEventTracesFullName())) _session.EventTracesFile = string.Empty;
                }
                // Saved on every call, with or without the end-time update; the cleared names are
                // kept in memory as well.
                ServerSessionLoader.SaveToFile(_session, SessionFullName);
            }
        }
        #endregion

        #region Get info from classes
        /// <summary>
        /// Collection of the text lines representing errors.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetErrorsText()
        {
            var errors = new List<string>();
            // If there is no error file, or the session has not started, this returns an empty
            // list rather than null.
            if (!System.IO.File.Exists(ErrorFullName))
                return errors;

            string line;
            // Read the file line by line.
            using (var file = new StreamReader(ErrorFullName, Globals.DumpErrorFileEncoding))
            {
                while ((line = file.ReadLine()) != null)
                    errors.Add(line);
            }
            return errors;
        }
        /// <summary>
        /// Remove temporary txt and csv files that were used to fill arrays of actions.
        /// </summary>
        public void RemoveTempFiles()
        {
            var dirInfo = new DirectoryInfo(SaveToDir);
            // Deletes every ".txt" and ".csv" file in SaveToDir, not only those from this session;
            // the event traces file also ends in ".csv" and is removed too. The Extension
            // comparison is case-sensitive.
            foreach (var file in dirInfo.GetFiles().Where(x => x.Extension == ".txt" || x.Extension == ".csv"))
            {
                var fileInfo = file;
                try
                {
                    // A failed delete, for example a locked file, is ignored and the loop moves on
                    // to the next file.
                    System.IO.File.Delete(fileInfo.FullName);
                }
                catch
                {
                }
            }
        }
        #endregion
        /// <summary>
        /// Check in-memory sessions to see which of them are alive (active/audited servers).
        /// </summary>
        public void CheckOnSesssions()
        {
            var sessions = ServerSessionFunctions.GetExistingServerSessions(SaveToDir);
        }
    }
}
