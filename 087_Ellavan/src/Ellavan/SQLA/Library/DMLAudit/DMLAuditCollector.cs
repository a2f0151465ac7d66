/*
 * Collects DML audit data for one SQL Server instance in two phases. Collect loads the saved
 * triggers info for the last session, reports audit errors from each tracked database, drops
 * triggers from databases that pass the status and privilege checks, and then appends new change
 * rows to a UTF-8 queue file in the server's session directory while advancing the stored
 * last-collect time. LoadCollectedInfo later streams that file back, groups lines by second,
 * merges entries per modification and object path, and deletes the file once it has been read
 * without error. A static method builds changes from a trace log instead.
 */
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.CollectConfig;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Properties;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLTrace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Ellavan.SQLA.Library.DMLAudit
{
    public partial class DMLAuditCollector
    {
        private readonly ConnectionFactory _connectionFactory;
        private readonly string _serverName;
        private readonly TaskInfo _taskInfo;
        private readonly ICollectInfoProvider<DmlCollectInfo> _collectInfoProvider;
        private readonly DmlCollectInfo _dmlCollectInfo;
        /// <summary>
        /// Captured once in the constructor so that the change query's upper bound, the audit error
        /// query, the old-statement cleanup and the saved last time all use the same UTC instant.
        /// </summary>
        private readonly DateTime _timestamp;
        private readonly string _localSessionDir;
        private readonly string _auditQueueFile;
        private readonly EventWriter _eventWriter;
        private readonly Ellavan.Spa.Common.CancellationToken _cancellationToken;
        private readonly int _dmlCollectCommandTimeout;
        /// <summary>
        /// Cap on the detail count of one merged SQLChange in FilterEvents; once a change holds
        /// this many details, later entries with the same key start a new SQLChange.
        /// </summary>
        private readonly int _maxChanges = 100;

        public DMLAuditCollector(string serverName, TaskInfo taskInfo, ICollectInfoProvider<DmlCollectInfo> collectInfoProvider, EventWriter eventWriter, ConnectionFactory connectionFactory, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            _serverName = serverName;
            _taskInfo = taskInfo;
            _collectInfoProvider = collectInfoProvider;
            _eventWriter = eventWriter;
            _connectionFactory = connectionFactory;
            _cancellationToken = cancellationToken;
            _dmlCollectCommandTimeout = taskInfo.ConnectionConfiguration.DmlCollectCommandTimeout;

            // The collect info, with its last time and database-exists flag, is read once here;
            // UpdateLastTime later writes the new time to the provider, but this in-memory copy is
            // not reloaded.
            _dmlCollectInfo = collectInfoProvider.Load(serverName);
            _timestamp = DateTime.UtcNow;
            // The session directory and the queue file path below are fixed here, so Collect and
            // LoadCollectedInfo on the same instance read and write the same file.
            _localSessionDir = ServerSessionFunctions.GetAndCreateServerSessionDir(taskInfo.LocalSavePath, taskInfo.ManagedObjectGuid, serverName);
            _auditQueueFile = Path.Combine(_localSessionDir, ConstFileNames.AuditFileName);
        }

        /// <summary>
        /// The order matters: errors are read before cleanup, so a database whose triggers are
        /// removed still has its errors reported, and SaveTimestamp runs last because it is what
        /// actually pulls changes into the queue file.
        /// </summary>
        public void Collect(ServerSession lastSession)
        {
            var triggersInfo = LoadTriggersInfo(lastSession);

            ProcessLogSessions(_timestamp, triggersInfo);

            CleanupDatabases(lastSession, triggersInfo);
            SaveTimestamp();
        }

        /// <summary>
        /// Removes the trigger from each tracked database when IsDatabaseExistsAndOffLine returns
        /// true and the health checker reports no privilege exceptions, then drops that database
        /// from the triggers info and persists the info only when something was removed.
        /// </summary>
        private void CleanupDatabases(ServerSession lastSession, DMLTriggersInfo triggersInfo)
        {
            var isChangedTriggersInfo = false;

            // A snapshot is iterated because matching databases are removed from
            // triggersInfo.Databases inside the loop, and removing items from a list while walking
            // it directly would break the walk.
            var databases = triggersInfo.Databases.ToArray();
            for (var i = 0; i < databases.Length; i++)
            {
                var databaseName = databases[i];
                var dbPool = new SimpleDbSqlConnectionPool(_serverName, databaseName, _connectionFactory);
                var healthChecker = new DatabaseHealthChecker(_serverName, databaseName, _taskInfo.ConnectionConfiguration, dbPool, _eventWriter, _cancellationToken);
                if (IsDatabaseExistsAndOffLine(databaseName, dbPool) && !healthChecker.GetHasPrivilegesExceptions())
                {
                    DMLAuditHelper.RemoveTriggerFromDb(_serverName, databaseName, dbPool, _taskInfo.ConnectionConfiguration, _cancellationToken);
                    triggersInfo.Databases.Remove(databaseName);
                    // Every trigger entry for the removed database is dropped as well, so the
                    // saved info has no triggers for a database it no longer lists.
                    triggersInfo.DMLAuditTriggers.RemoveAll(tr => tr.DatabaseName.Equals(databaseName));
                    isChangedTriggersInfo = true;
                }
            }

            if (isChangedTriggersInfo)
            {
                SaveDMLTriggersInfo(lastSession, triggersInfo);
            }
        }

        /// <summary>
        /// Despite its name, this method runs the whole change pull: it writes the queue file, then
        /// stores the new last time, then cleans up old statements on the server. The cleanup runs
        /// only when the first two steps succeed, and each stage has its own catch, so a failure is
        /// logged and written as an event rather than thrown to Collect.
        /// </summary>
        private void SaveTimestamp()
        {
            var dataCollected = false;

            try
            {
                Trace.TraceInformation(string.Format("DMLAuditCollector for {0}: collecting with timestamp {1}, last timestamp {2}, database {3} exists", _serverName, _timestamp, _dmlCollectInfo.LastTime, _dmlCollectInfo.IsDbExist));

                // When the collect info says the database does not exist, nothing is pulled, the
                // last time stays unchanged and no cleanup runs.
                if (!_dmlCollectInfo.IsDbExist)
                    return;

                GetChanges();

                // The last time advances only after GetChanges has written every row, so a failed
                // pull is retried from the old last time on the next run.
                _collectInfoProvider.UpdateLastTime(_dmlCollectInfo.ServerName, _timestamp);
                dataCollected = true;

                Trace.TraceInformation("DMLAuditCollector for " + _serverName + ": timestamp saved");
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("DMLAuditCollector - RetrieveChangesInfo: Exception on {0}:{1}", _serverName, ex));
                _eventWriter.WriteTargetErrorEvent(_serverName, EventLogResources.UNEXPECTED_DML_ERROR, ex);
            }

            try
            {
                if (dataCollected)
                {
                    RemoveProcessedOldStatements();

                    Trace.TraceInformation("DMLAuditCollector for {0}: old statements removed", _serverName);
                }
            } 
            catch(Exception ex)
            {
                Trace.TraceError(string.Format("DMLAuditCollector - RemoveProcessedOldStatements: Exception on {0}:{1}", _serverName, ex));
                _eventWriter.WriteTargetWarningEvent(_serverName, EventLogResources.REMOVE_OLD_DATA_ERROR, ex);
            }
        }

        /// <summary>
        /// Each error is written both to the trace and as a target error event; a null trace text
        /// is traced as an empty string.
        /// </summary>
        private void ProcessLogSessions(DateTime timestamp, DMLTriggersInfo triggersInfo)
        {
            var errors = GetAuditErrors(_serverName, triggersInfo.Databases, timestamp);
            foreach (var error in errors)
            {
                var msg = error.ToTrace();
                Trace.TraceError(msg ?? string.Empty);
                _eventWriter.WriteTargetErrorEvent(_serverName, error.ToString(), null);
            }
        }

        private List<DMLAuditError> GetAuditErrors(string serverName, List<string> databases, DateTime timestamp)
        {
            // Copies the list so that adding the ResourceText07 database for checking does not
            // change the triggers info passed in. The name is added only once, even when it is
            // already tracked.
            var databasesToCheck = new List<string>(databases);
            if (!databasesToCheck.Contains(ResourceStrings.ResourceText07()))
                databasesToCheck.Add(ResourceStrings.ResourceText07());

            var errorList = new List<DMLAuditError>();
            var sqlConnectionPool = new SimpleSqlConnectionPool(_serverName, _connectionFactory);

            foreach (var database in databasesToCheck)
            {
                try
                {
                    // Exceptions are caught per database, so one failing database is reported and
                    // the rest are still checked.
                    errorList.AddRange(GetAuditErrors(serverName, database, sqlConnectionPool, timestamp));
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("DMLAuditCollector - GetAuditErrors: Exception on {0}, database name {1}: {2}", _serverName, database, ex));
                    _eventWriter.WriteTargetErrorEvent(_serverName, "DMLAuditCollector - GetAuditErrors error on " + database + ": ", ex);
                }
            }

            return errorList;
        }

        private List<DMLAuditError> GetAuditErrors(string serverName, string databaseName, ISqlConnectionPool sqlConnectionPool, DateTime timestamp)
        {
            var result = new List<DMLAuditError>();
            if (!IsDatabaseExistsAndOffLine(databaseName, sqlConnectionPool))
                return result;

            var commandText = string.Format(ResourceStrings.ResourceText21(), databaseName);
            using (var cmd = CreateCommand(commandText, sqlConnectionPool))
            {
                cmd.CommandTimeout = _dmlCollectCommandTimeout;
                var parameter = new SqlParameter();
                parameter.ParameterName = "@p_Timestamp";
                parameter.SqlDbType = SqlDbType.DateTime;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = timestamp;
                cmd.Parameters.Add(parameter);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // DateTime and ErrorState are converted with Convert, so a row where
                        // either is DBNull throws; the exception reaches the per-database catch in
                        // the caller.
                        result.Add(new DMLAuditError(
                            serverName,
                            Convert.ToDateTime(reader["DateTime"]),
                            reader["ErrorSeverity"].ToString(),
                            reader["ErrorMessage"].ToString(),
                            reader["ErrorProcedure"].ToString(),
                            reader["ErrorServerName"].ToString(),
                            Convert.ToInt32(reader["ErrorState"]),
                            reader["Database"].ToString()
                        ));
                    }
                }
            }

            commandText = string.Format(ResourceStrings.ResourceText24(), databaseName);
            using (var cmd = CreateCommand(commandText, sqlConnectionPool))
            {
                cmd.CommandTimeout = _dmlCollectCommandTimeout;
                var parameter = new SqlParameter();
                parameter.ParameterName = "@p_Timestamp";
                parameter.SqlDbType = SqlDbType.DateTime;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = timestamp;
                cmd.Parameters.Add(parameter);
                // Runs only after the reader above has been read to the end and disposed, so the
                // two statements never run at the same time on the pooled connection.
                cmd.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Looks up the name in master.dbo.sysdatabases and returns true only when a row exists and
        /// its status byte equals 0. A missing database returns false, and a null name is sent as
        /// an empty string.
        /// </summary>
        private bool IsDatabaseExistsAndOffLine(string databaseName, ISqlConnectionPool sqlConnectionPool)
        {
            var commandText = "SELECT status from master.dbo.sysdatabases WHERE name = @p_DatabaseName";

            using (var cmd = CreateCommand(commandText, sqlConnectionPool))
            {
                var nameParameter = new SqlParameter();
                nameParameter.ParameterName = "@p_DatabaseName";
                nameParameter.SqlDbType = SqlDbType.NVarChar;
                nameParameter.Direction = ParameterDirection.Input;
                nameParameter.Value = databaseName ?? string.Empty;
                cmd.Parameters.Add(nameParameter);

                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        var status = SqlHelper.GetValue<byte>(rdr, "status");
                        Trace.TraceInformation(string.Format("DMLAuditCollector for {0}: status for database {1} is {2}", _serverName, databaseName, status));

                        return status == 0;
                    }

                    Trace.TraceInformation("DMLAuditCollector for " + _serverName + ": database " + databaseName + " not found");
                    return false;
                }
            }
        }

        /// <summary>
        /// Calls the stored procedure named by ResourceText43 with the collect timestamp. It is
        /// reached only after the queue file was written and the last time was saved.
        /// </summary>
        private void RemoveProcessedOldStatements()
        {
            using (var conn = _connectionFactory.CreateConnection(_serverName, ResourceStrings.ResourceText07()))
            {
                conn.Open();
                var sqlCommand = new SqlCommand
                                     {
                                         Connection = conn.SqlConnection, 
                                         CommandTimeout = this._dmlCollectCommandTimeout, 
                                         CommandType = CommandType.StoredProcedure,
                                         CommandText = ResourceStrings.ResourceText43()
                                     };
                var parameter = new SqlParameter();
                parameter.ParameterName = "@p_Timestamp";
                parameter.DbType = DbType.DateTime;
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = this._timestamp;
                sqlCommand.Parameters.Add(parameter);
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Calls the stored procedure named by ResourceText42 for the window from the last collect
        /// time to the current timestamp and appends one DMLAuditEntry text line per returned row
        /// to the queue file. Lines from an earlier run that were never loaded stay ahead of the
        /// new ones.
        /// </summary>
        private void GetChanges()
        {
            using (var sqlCon = _connectionFactory.CreateConnection(_serverName, ResourceStrings.ResourceText07()))
            {
                sqlCon.Open();

                var sqlCommand = new SqlCommand
                                     {
                                         Connection = sqlCon.SqlConnection, 
                                         CommandTimeout = this._dmlCollectCommandTimeout, 
                                         CommandType = CommandType.StoredProcedure,
                                         CommandText = ResourceStrings.ResourceText42()
                                     };
                var parameter = new SqlParameter();
                parameter.ParameterName = "@p_LastDateTime";
                parameter.DbType = DbType.DateTime;
                parameter.Direction = ParameterDirection.Input;
                // An unset last time is replaced by SqlDateTime.MinValue, because
                // DateTime.MinValue lies before the earliest value a SQL datetime parameter
                // accepts.
                parameter.Value = _dmlCollectInfo.LastTime != default(DateTime) ? (SqlDateTime)_dmlCollectInfo.LastTime : SqlDateTime.MinValue;
                sqlCommand.Parameters.Add(parameter);

                var parameter1 = new SqlParameter();
                parameter1.ParameterName = "@p_CurDateTime";
                parameter1.DbType = DbType.DateTime;
                parameter1.Direction = ParameterDirection.Input;
                parameter1.Value = _timestamp;
                sqlCommand.Parameters.Add(parameter1);

                using (var reader = sqlCommand.ExecuteReader())
                {
                    // The file is opened only when rows exist, so a run with no changes does not
                    // create an empty queue file.
                    if (reader.HasRows)
                    {
                        using (var stream = new StreamWriter(_auditQueueFile, true, Encoding.UTF8))
                        {
                            while (reader.Read())
                            {
                                stream.WriteLine(new DMLAuditEntry(
                                    Convert.ToDateTime(reader["SensitiveSessioncts"]),
                                    (ChangeType)Convert.ToInt32(reader["ChangeType"]),
                                    new Guid(reader["SensitiveSessioncguid"].ToString()),
                                    reader["ObjectType"].ToString(),
                                    reader["Database"].ToString(),
                                    reader["SchemaName"].ToString(),
                                    reader["ObjectName"].ToString(),
                                    reader["TextData"].ToString(),
                                    reader["WhoOld"].ToString(),
                                    reader["AppName"] == null ? string.Empty : reader["AppName"].ToString(),
                                    reader["HostName"] == null ? string.Empty : reader["HostName"].ToString(),
                                    reader["LoginName"] == null ? string.Empty : reader["LoginName"].ToString(),
                                    Convert.ToInt32(reader["ModificationID"])
                                    ).ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterator: nothing runs until the caller enumerates it. The queue file is deleted only
        /// when enumeration runs to the end with no load error; a caller that stops early, or a
        /// cancellation, leaves the file for the next call.
        /// </summary>
        public IEnumerable<SQLChange> LoadCollectedInfo()
        {
            Trace.TraceInformation("DMLAuditCollector for " + _serverName + ": Starting queue file processing " + _auditQueueFile);
            _cancellationToken.ThrowIfCancellationRequested();

            if (!File.Exists(_auditQueueFile))
                yield break;

            long counter = 0;

            DMLAuditEntry overflowEntry = null;
            List<DMLAuditEntry> buffer = new List<DMLAuditEntry>();
            Exception error;

            using (var stream = new StreamReader(_auditQueueFile))
            {
                // LoadBuffer returns false at end of file even when it has just filled the buffer
                // with a final group, so the Count check makes sure that last group is still
                // filtered and yielded.
                while (LoadBuffer(stream, buffer, ref overflowEntry, out error) || buffer.Count > 0)
                {
                    _cancellationToken.ThrowIfCancellationRequested();

                    if (error != null)
                    {
                        Trace.TraceError(string.Format("DMLAuditCollector for {0}:  LoadBuffer error {1}", _serverName, error));
                        _eventWriter.WriteTargetErrorEvent(_serverName, EventLogResources.UNEXPECTED_DML_ERROR, error);
                        // On a load error, changes already yielded stand, the file is kept because
                        // error is not null, and the completion trace below is skipped.
                        yield break;
                    }

                    foreach (var c in FilterEvents(buffer))
                    {
                        counter++;
                        yield return c;
                    }

                    // The buffer is cleared only after all its changes have been yielded, because
                    // FilterEvents reads it lazily while the caller enumerates.
                    buffer.Clear();
                }
            }

            if (error == null)
            {
                try
                {
                    File.Delete(_auditQueueFile);
                    Trace.TraceInformation("DMLAuditCollector for " + _serverName + ": Temporary file deleted successfully: " + _auditQueueFile);
                }
                catch (Exception ex)
                {
                    _eventWriter.WriteTargetWarningEvent(_serverName, string.Format(EventLogResources.REMOVE_TEMP_FILE_ERROR, _auditQueueFile), ex);
                }
            }

            Trace.TraceInformation(string.Format("DMLAuditCollector for {0}: Information collecting from SQL completed. Changes collected {1}", _serverName, counter));
        }

        /// <summary>
        /// Fills the buffer with one group of entries that fall within the same second, starting
        /// with the entry carried over from the last call. The first entry that falls outside the
        /// group is parsed, left out of the buffer and handed back in overflowEntry. For example,
        /// entries at 10:00:00.200 and 10:00:00.900 form one group, and 10:00:01.100 ends it
        /// because its second differs. Returns true when more input may follow and false at end of
        /// file or on error; an error is returned through the out parameter.
        /// </summary>
        private bool LoadBuffer(StreamReader stream, List<DMLAuditEntry> buffer, ref DMLAuditEntry overflowEntry, out Exception error)
        {
            error = null;
            DMLAuditEntry entry;

            try
            {
                DateTime entryTimestamp = default(DateTime);

                if (overflowEntry != null)
                {
                    // A clone of the carried entry starts the new buffer, and its time becomes the
                    // group's reference time.
                    buffer.Add((DMLAuditEntry)overflowEntry.Clone());
                    entryTimestamp = overflowEntry.ChangeTime;
                    overflowEntry = null;
                }

                while (true)
                {
                    _cancellationToken.ThrowIfCancellationRequested();

                    string line = stream.ReadLine();
                    if (line == null)
                        return false;

                    entry = (DMLAuditEntry)line;

                    // At 200,000 entries the group is cut even within the same second; the entry
                    // just read is carried to the next call, so entries from one second can end up
                    // in separate buffers.
                    if (buffer.Count == 200000)
                    {
                        overflowEntry = entry;
                        return true;
                    }

                    if (entryTimestamp == default(DateTime))
                    {
                        entryTimestamp = entry.ChangeTime;
                        buffer.Add(entry);
                    }
                    else
                    {
                        // The second-field check below alone would group 10:00:05.1 with
                        // 10:00:05.9 but not with 10:01:05.1; this check stops entries a full
                        // second or more apart from joining, whatever their second field.
                        if (entry.ChangeTime - entryTimestamp >= TimeSpan.FromMilliseconds(1000))
                            break;

                        if (entry.ChangeTime.Second != entryTimestamp.Second)
                            break;

                        buffer.Add(entry);
                    }
                }

                // Reached only through a break, so entry is the first entry of the next group.
                overflowEntry = entry;
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
            }

            return false;
        }

        /// <summary>
        /// Merges the entries of one buffer by ModificationID plus object path, compared ignoring
        /// case. The first entry for a key is kept as its own SQLChange, with the server name and a
        /// dot put in front of its path and GUID. Later entries add their details to the newest
        /// change for that key until it holds _maxChanges details, and after that they become new
        /// changes. If each entry carries one detail, 250 entries with one key give changes of 100,
        /// 100 and 50 details.
        /// </summary>
        private IEnumerable<SQLChange> FilterEvents(List<DMLAuditEntry> buffer)
        {
            var dict = new Dictionary<string, List<SQLChange>>(StringComparer.OrdinalIgnoreCase);

            foreach (var entry in buffer)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                var elem = entry.ToSQLChangeElem();
                // The key is built from the path before the server prefix is added, so later
                // entries with the unprefixed path still match.
                var key = string.Format("{0}:{1}", entry.ModificationID, elem.strObjectPath);
                if (dict.ContainsKey(key))
                {
                    var prevList = dict[key];
                    var prev = prevList[prevList.Count - 1];
                    if (prev.arrDetails.Count < _maxChanges)
                        prev.arrDetails.AddRange(elem.arrDetails);
                    else
                        prevList.Add(elem);
                }
                else
                {
                    elem.strObjectPath = elem.strObjectGuid = _serverName + "." + elem.strObjectPath;
                    dict.Add(key, new List<SQLChange>() { elem });
                }
            }

            foreach (var i in dict.Values)
            {
                foreach (var j in i)
                {
                    yield return j;
                }
            }
        }

        /// <summary>
        /// Builds one table-level change for each pair of trace statement event and DML trigger
        /// where the event's object GUID starts with the server and the trigger's database name and
        /// the event details contain the trigger's table name, both compared ignoring case. One
        /// event that matches several triggers therefore gives several changes. An empty log name
        /// or a missing log file gives an empty list.
        /// </summary>
        public static IEnumerable<SQLChange> LoadCollectedInfoFromTrace(string traceLog, string triggersFileName, string serverName, string sessionDir, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            Trace.TraceInformation("DMLAuditCollector for " + serverName + ": Loading from trace log file " + traceLog + ", DML triggers info file " + triggersFileName);
            cancellationToken.ThrowIfCancellationRequested();

            var changeList = new List<SQLChange>();
            if (string.IsNullOrEmpty(traceLog))
                return changeList;

            string auditTraceFilePath = Path.Combine(sessionDir, traceLog);
            if (!File.Exists(auditTraceFilePath))
                return changeList;

            var serverSessionInfo = LoadDMLTriggersInfo(Path.Combine(sessionDir, triggersFileName), serverName);

            var traceCollector = new TraceCollector { TraceFileName = auditTraceFilePath };
            var events = traceCollector.LoadStmtEvents(cancellationToken);

            for (int i = 0; i < events.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var traceEvent = events[i];

                foreach (var trigger in serverSessionInfo.DMLAuditTriggers)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!traceEvent.strObjectGuid.StartsWith(serverName + "." + trigger.DatabaseName + ".", StringComparison.OrdinalIgnoreCase) ||
                        !traceEvent.details.ToLower().Contains(trigger.TableName.ToLower()))
                        continue;

                    var change = new SQLChange();

                    change.ctChangeType = traceEvent.ctChangeType;
                    change.strObjectGuid = traceEvent.strObjectGuid;
                    change.strObjectPath = string.Format("{0}.{1}.{2}.{3}", serverName, trigger.DatabaseName, trigger.TableSchemaName, trigger.TableName);
                    change.strObjectType = "Table";
                    // When the repository parser returns DateTime.MinValue, Convert.ToDateTime is
                    // tried next, and it throws if the text cannot be parsed.
                    change.when = Repository_Utils.ParseDateTime(traceEvent.when);
                    if (change.when == DateTime.MinValue)
                        change.when = Convert.ToDateTime(traceEvent.when);
                    change.ChangedBy = traceEvent.who;
                    change.Workstation = traceEvent.workstation;
                    change.ApplicationName = traceEvent.appName;

                    var changeDetail = new SQLChangeDetail();
                    changeDetail.bMulti = false;
                    changeDetail.ReportChangeType = ReportChangeType.Is;
                    changeDetail.strPropName = "batch text";
                    // A remove event puts the event's object type in the old value and leaves the
                    // new value null; any other change type puts it in the new value with an empty
                    // old value.
                    switch (traceEvent.ctChangeType)
                    {
                        case ChangeType.ctRemove:
                            changeDetail.strOldVal = traceEvent.strObjectType;
                            changeDetail.strNewVal = null;
                            break;
                        default:
                            changeDetail.strOldVal = string.Empty;
                            changeDetail.strNewVal = traceEvent.strObjectType;
                            break;
                    }

                    change.arrDetails.Add(changeDetail);
                    changeList.Add(change);
                }
            }
            Trace.TraceInformation("DMLAuditCollector for " + serverName + ": Completed loading from trace log file");
            return changeList;
        }

        private static void SaveDMLTriggersInfo(string dmlTriggersInfo, string serverName, DMLTriggersInfo triggersInfo)
        {
            // The store is rooted at the directory that contains the target file, and the full
            // path is passed as the name to save under.
            var store = new BinaryFileStore(Directory.GetParent(dmlTriggersInfo).FullName);
            store.Save(triggersInfo, dmlTriggersInfo);
            Trace.TraceInformation("DMLAuditCollector for " + serverName + ": successfully saved " + dmlTriggersInfo);
        }

        private DMLTriggersInfo LoadTriggersInfo(ServerSession lastSession)
        {
            // The triggers file name comes from the last session's DML audit info and is read from
            // this server's session directory; SaveDMLTriggersInfo below writes back to the same
            // path.
            string dmlTriggersInfo = Path.Combine(_localSessionDir, lastSession.DMLAuditInfo.TriggersFileName);
            var triggersInfo = LoadDMLTriggersInfo(dmlTriggersInfo, _serverName);
            return triggersInfo;
        }

        private void SaveDMLTriggersInfo(ServerSession lastSession, DMLTriggersInfo triggersInfo)
        {
            string dmlTriggersInfo = Path.Combine(_localSessionDir, lastSession.DMLAuditInfo.TriggersFileName);
            SaveDMLTriggersInfo(dmlTriggersInfo, _serverName, triggersInfo);
        }

        /// <summary>
        /// Every command built here goes through DMLAuditHelper with this task's connection
        /// configuration and cancellation token, taking its connection from the given pool.
        /// </summary>
        private SqlCommandEx CreateCommand(string text, ISqlConnectionPool connectionPool)
        {
            return DMLAuditHelper.CreateCommand(text, connectionPool, _taskInfo.ConnectionConfiguration, _cancellationToken);
        }
    }
}
