/*
 * Collects one snapshot of a SQL Server instance for a task and saves it through the shared
 * DataSaver session. Collect first reads trace settings and the log path, then snapshots the
 * server schema in parallel over a connection pool, runs the trace log parser, records DML audit
 * triggers and manages server tracing, saving the session after each stage. Availability-group
 * flags choose the stages, and the trace fields that GetTraceInformation stores on the dumper and
 * the DataSaver are the inputs that StartAndWaitLogParser later reads. Cancellation is checked
 * between stages, errors go to the dumper's error stream, and completion is always signalled
 * through the wait handle passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.DMLAudit;
using Ellavan.SQLA.Library.Helpers;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using Ellavan.SQLA.Library.SQLSnapshot.SQLDumper;
using Ellavan.SQLA.Library.SQLTrace;
using Ellavan.SQLA.Library.TxtConfig;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.SQLSnapshot
{
    public class SnapshotCollector
    {
        private readonly DataSaver dataSaver;
        private readonly DMLAuditManager dmlAuditManager;
        /// <summary>
        /// Not readonly because Collect creates a new dumper on each call; the private helpers read
        /// trace names and the error writer from this field.
        /// </summary>
        private SqlDumper sqlDumper;
        private readonly string saveToPath;
        private readonly string moiGuid;
        private readonly TaskInfo taskInfo;
        private readonly EventWriter eventWriter;
        private readonly ConnectionFactory connectionFactory;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Starts the saver session as soon as the collector is built, before any collection runs.
        /// </summary>
        public SnapshotCollector(DataSaver dataSaver, TaskInfo taskInfo, EventWriter eventWriter, ConnectionFactory connectionFactory, 
            CancellationToken cancellationToken)
        {
            this.dataSaver = dataSaver;
            this.dataSaver.StartSession();
            this.taskInfo = taskInfo;
            this.eventWriter = eventWriter;
            saveToPath = taskInfo.LocalSavePath;
            moiGuid = taskInfo.ManagedObjectGuid;
            this.connectionFactory = connectionFactory;
            _cancellationToken = cancellationToken;
            // For availability-group members the manager stays null, so every later call on it
            // uses ?. and becomes a no-op.
            if (!dataSaver.Server.IsAgMember)
            {
                dmlAuditManager = new DMLAuditManager(dataSaver, taskInfo, connectionFactory, eventWriter, cancellationToken);
            }
        }

        /// <summary>
        /// Runs the stages in a fixed order on the calling thread, and sets the sync event in the
        /// finally block whether the run ends normally, by cancellation or by error. If setting the
        /// event fails, the failure is logged with the handle state and rethrown.
        /// </summary>
        public void Collect(PathsToTraceLogs paths, ManualResetEvent sync)
        {
            try
            {
                // A new dumper per run is kept in the field so that GetTraceInformation, the
                // snapshot processors and LogError all write to the same error stream.
                var sqlDumper = new SqlDumper(dataSaver);
                this.sqlDumper = sqlDumper;
                var server = dataSaver.Server;


                // A failure while reading trace information only raises a warning; the later
                // stages still run with whatever trace names, path and version were already set.
                try
                {
                    if (!SqlSnapshotFunction.IsOmitTraceServer(dataSaver.Server.Name) && !server.IsAgEndPoint)
                    {
                        GetTraceInformation(paths);
                    }
                }
                catch (Exception exc)
                {
                    Trace.TraceWarning(CommonResources.STR_ERROR_STOP_TRACE, exc);
                }

                // A stand-alone server and an availability-group endpoint get the schema snapshot;
                // a group member that is not the endpoint skips it.
                if (!server.IsAgMember || server.IsAgEndPoint)
                {
                    SnapshotServerSchema();
                    if (!server.IsAgMember)
                    {
                        // Triggers are generated only for servers outside an availability group,
                        // which are also the only ones with a DML audit manager.
                        dmlAuditManager?.GenerateTriggers();
                    }
                    this.sqlDumper.SortDump();
                    // Each stage saves before checking cancellation, so work already finished is
                    // saved even when the run stops at that check.
                    dataSaver.SaveSession(false);
                    _cancellationToken.ThrowIfCancellationRequested();
                }

                // The log parser uses the trace names, log path and Lcid that GetTraceInformation
                // stored, so it must come after that step.
                if (!server.IsAgEndPoint)
                {
                    StartAndWaitLogParser();
                    dataSaver.SaveSession(false);
                    _cancellationToken.ThrowIfCancellationRequested();
                }

                if (!server.IsAgMember)
                {
                    SnapshotDMLAuditSchema();
                    dataSaver.SaveSession(false);
                    _cancellationToken.ThrowIfCancellationRequested();
                }

                if (!server.IsAgEndPoint)
                {
                    TraceManager.ManageServerTracing(dataSaver, connectionFactory);
                    dataSaver.SaveSession(false);
                    _cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged as information and is not written to the error dump.
                Trace.TraceInformation(string.Format(CommonResources.STR_USER_CANCELLED_EXCEPTION, dataSaver.Server));
            }
            catch (Exception ex)
            {
                try
                {
                    // The error is traced and also written to the dumper error stream before
                    // ErrorDump; a failure while saving that information is only traced.
                    Trace.TraceError(string.Format(CommonResources.STR_PROCESSING_ERROR, ex));
                    sqlDumper.swErr.WriteLine(CommonResources.STR_ERROR_EXCLAMATION + ex.Message);

                    sqlDumper.ErrorDump();
                }
                catch (Exception e)
                {
                    Trace.TraceError(CommonResources.STR_ERROR_CAN_NOT_SAVE_ERROR_INFORMATION, e);
                }
            }
            finally
            {
                try
                {
                    // Closes the error dump on every exit path, including cancellation.
                    sqlDumper.CloseErrorDump();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format(CommonResources.STR_ERROR_LOG_CLOSE_ERROR, ex));
                }
                try
                {
                    sync.Set();
                }
                catch (Exception exception)
                {
                    Trace.TraceError(string.Format(CommonResources.STR_WAIT_HANDLE_IS_CLOSED__WAIT_HANDLE_IS_INVALID__LAST_WIN32_ERROR____EXCEPTION_,
                        sync.SafeWaitHandle.IsClosed, sync.SafeWaitHandle.IsInvalid, Marshal.GetLastWin32Error(), exception));
                    throw;
                }
            }
        }

        private void SnapshotServerSchema()
        {
            var server = dataSaver.Server;
            // The configured count is halved here and doubled again for the pool. For example, 7
            // gives 3 workers and a pool of 6 connections; an odd count loses one connection.
            int snapshotConnectionPoolCount = taskInfo.ConnectionConfiguration.SnapshotCollectConnectionPoolCount / 2;
            // A missing admin role only produces a warning event, and the snapshot continues.
            CheckServerAdministrativePermission(server, connectionFactory);

            using (var connectionPool = new MultiThreadSqlConnectionPool(server, 2 * snapshotConnectionPoolCount, connectionFactory))
            {
                var dumper = new SqlCommandRepository(connectionPool, taskInfo, _cancellationToken);

                // Every DetailsType value is permitted, so the task provider is not limited to a
                // subset.
                var permittedTypes = Enum.GetValues(typeof(DetailsType)).Cast<DetailsType>().ToList();
                var omitList = new OmitStoreList();

                var snapshotObjectCollectorFactory = new SnapshotObjectCollectorFactory(server, omitList, dumper, _cancellationToken);

                var snapshotTaskProvider = new SnapshotTaskProvider(server, permittedTypes);


                ServerSnapshotProcessor perfCounterObserver = null;

                // The dumper and task provider always receive snapshot details; the DML audit
                // manager and performance counter processor are added only for servers outside an
                // availability group.
                var snapshotDetailProcessors = new List<ISnapshotDetailProcessor>
                {
                    sqlDumper,
                    snapshotTaskProvider
                };

                if (!server.IsAgMember)
                {
                    snapshotDetailProcessors.Add(dmlAuditManager);
                    if (taskInfo.CountersConfiguration.CollectCounters)
                    {
                        perfCounterObserver = new ServerSnapshotProcessor(taskInfo, server);
                        snapshotDetailProcessors.Add(perfCounterObserver);
                    }
                }

                var serverProcessor = new ServerProcessor(server, snapshotObjectCollectorFactory, snapshotTaskProvider,
                    snapshotDetailProcessors, eventWriter);

                serverProcessor.Process(snapshotConnectionPoolCount, _cancellationToken);

                // Counters are sent only after processing ends; for group members the observer is
                // still null, so ?. skips the call even when counters are configured.
                if (taskInfo.CountersConfiguration.CollectCounters)
                {
                    perfCounterObserver?.SendCounters();
                }
            }
        }

        /// <summary>
        /// Checks the admin role through ServerInfoHelper and writes a target warning event for a
        /// non-admin account instead of stopping the snapshot.
        /// </summary>
        private void CheckServerAdministrativePermission(IServer server, ConnectionFactory connectionFactory)
        {
            if (!ServerInfoHelper.IsUserInAdminRole(server, connectionFactory))
            {
                _ = taskInfo.ScopeProvider.GetItem(server).AccountInfo.UserName;
                eventWriter.WriteTargetWarningEvent(server, Messages.GetMessage03(), null);
            }
        }

        /// <summary>
        /// Saves trigger information and then manages DML auditing; with a null manager both calls
        /// do nothing.
        /// </summary>
        private void SnapshotDMLAuditSchema()
        {

            try
            {
                dmlAuditManager?.SaveServerTriggersInfo();

                // The inner try lets a failure in ManageDMLAuditingOnServer be reported with a
                // short message after trigger information was already saved.
                try
                {
                    dmlAuditManager?.ManageDMLAuditingOnServer();
                }
                catch (Exception exc)
                {
                    string message = exc.Message;
                    if (exc.Message != null)
                    {
                        // Keeps only the first line of the message for the warning. For example,
                        // "Timeout expired" followed by a newline and more text becomes "Timeout
                        // expired"; the full exception still goes to the trace.
                        int index = message.IndexOf(Environment.NewLine);
                        if (index != -1)
                        {
                            message = message.Substring(0, index);
                        }
                    }
                    string warningMessage =
                        string.Format(CommonResources.STR_ERROR_FORMAT_ENUMERATE_SERVER_DML_TRIGGERS, Messages.GetMessage04(), message);
                    LogError(warningMessage, string.Format("{0} ({1})", warningMessage, exc), sqlDumper);
                }
            }
            catch (Exception ex)
            {
                // Reached when SaveServerTriggersInfo fails; here the whole exception message is
                // used without trimming.
                string warningMessage = string.Format(CommonResources.STR_ERROR_FORMAT_ENUMERATE_SERVER_DML_TRIGGERS,
                    Messages.GetMessage04(), ex.Message);
                LogError(warningMessage, string.Format("{0} ({1})", warningMessage, ex), sqlDumper);
            }
        }

        private void StartAndWaitLogParser()
        {
            var logError = string.Empty;
            // The most recent earlier session with a snapshot supplies the baseline trace log
            // version.
            var pInfoPrev = ServerSessionFunctions.GetPreviousSessionWithSnapshot(dataSaver.SaveToDir, dataSaver.Session);

            // Without an earlier session the current version serves as both baseline and current
            // version. With an earlier session at version 3 and a current version of 4, Run
            // receives 3 and 4, and its last argument is false.
            int traceLogVersionPrevSession = pInfoPrev != null ? pInfoPrev.ServerTrace.Version : dataSaver.TraceLogVersion;

            string strErr = string.Empty;

            try
            {
                var trStrace = new TraceCollector(dataSaver.Server, connectionFactory);
                trStrace.TraceFileName = dataSaver.TraceLogFullName;
                trStrace.Lcid = dataSaver.Lcid;
                trStrace.pathToLog = dataSaver.PathToLog;
                trStrace.Run(sqlDumper.traceName, sqlDumper.traceFilterName, sqlDumper.traceFilterStmtName, sqlDumper.traceFileCount, traceLogVersionPrevSession, dataSaver.TraceLogVersion, pInfoPrev == null);
                // A warning from the collector is logged, while the stage still counts as
                // finished.
                strErr = trStrace.Warning;
                if (!string.IsNullOrEmpty(strErr))
                {
                    LogError(strErr, string.Format(CommonResources.STR_ERR_PROC, strErr), sqlDumper);
                }
            }
            catch (Exception exc)
            {
                // Uses the collector warning if one was read before the exception, and otherwise
                // the exception message.
                logError = strErr.Length != 0 ? strErr : exc.Message;
                LogError(logError, string.Format("{0} {1}", logError, exc.StackTrace), sqlDumper);
            }
        }

        /// <summary>
        /// Writes the short message, followed by a blank line, to the dumper error stream and sends
        /// the detailed message only to the trace.
        /// </summary>
        private static void LogError(string warningMessage, string debugMessage, SqlDumper sqlDumper)
        {
            sqlDumper.swErr.WriteLine("{0}{1}", warningMessage, Environment.NewLine);
            Trace.TraceInformation(debugMessage);
        }


        /// <summary>
        /// Uses one connection for a fixed sequence of steps. It reads the Lcid, resolves the log
        /// path through up to three sources, and reads the local trace-info script, rewriting lines
        /// and picking up a trace log version from them. It then adapts the script for availability
        /// groups, starts a trace when the version changed, and runs the script to fill the
        /// dumper's trace fields.
        /// </summary>
        private void GetTraceInformation(PathsToTraceLogs paths)
        {
           
            using (var connection = connectionFactory.CreateConnection(dataSaver.Server))
            {
                connection.Open();

                SqlDataReader dataReader = null;

                Trace.TraceInformation("Requested trace info for server: {0}", dataSaver.Server);
                try
                {
                    // Only the Lcid column is used; a value that cannot be parsed is traced, and
                    // the Lcid keeps its earlier value.
                    var command = new SqlCommand(ResourceStrings.ResourceText48(), connection.SqlConnection) { CommandTimeout = 600 };
                    dataReader = command.ExecuteReader(CommandBehavior.SingleRow);

                    while (dataReader.Read())
                    {
                        try
                        {
                            dataSaver.Lcid = Convert.ToInt32(dataReader["Lcid"].ToString());
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation("GetEventConfig was {0} server. Error: {1}", dataSaver.Server, ex);
                        }
                    }
                    dataReader.Close();
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation("GetEventConfig was {0} server. Error: {1}", dataSaver.Server, ex);
                }

                // Each reader is closed before the next command on this connection, because a
                // SqlConnection without multiple active result sets allows only one open reader.
                if (dataReader != null)
                    dataReader.Close();

                Trace.TraceInformation("GetLogPath for {0}, with lcid={1}", dataSaver.Server, dataSaver.Lcid);

                // A path configured for this server name takes precedence over both queries below.
                dataSaver.PathToLog = paths.GetPathByServer(dataSaver.Server.Name);

                if (string.IsNullOrEmpty(dataSaver.PathToLog))
                {

                    Trace.TraceInformation("Trying to get log path by default for server {0}", dataSaver.Server);

                    try
                    {
                        var command = new SqlCommand(ResourceStrings.ResourceText49(), connection.SqlConnection) { CommandTimeout = 600 };
                        dataReader = command.ExecuteReader(CommandBehavior.SingleRow);
                        while (dataReader.Read())
                        {
                            // Keeps the text before the last occurrence of the marker string and
                            // appends a backslash. If the marker starts at index 20, the first 20
                            // characters are kept. If the marker is absent, Remove(-1) throws, and
                            // the catch leaves PathToLog unchanged.
                            dataSaver.PathToLog = string.Format(@"{0}\", dataReader["path"].ToString().Remove(
                                dataReader["path"].ToString().LastIndexOf(ResourceStrings2.GetString(-49778806), StringComparison.Ordinal)));
                        }
                        dataReader.Close();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceInformation("GetLogPathDefault was failed on server: {0}. Error: {1}",
                            dataSaver.Server, ex);
                    }
                    Trace.TraceInformation("Default log path for server {0} == '{1}'", dataSaver.Server, dataSaver.PathToLog);
                }
                if (dataReader != null)
                    dataReader.Close();

                // Last source for the log path, used only when the configured path and the default
                // query both left it empty.
                if (string.IsNullOrEmpty(dataSaver.PathToLog))
                {
                    try
                    {
                        var command = new SqlCommand(ResourceStrings.ResourceText50(), connection.SqlConnection) { CommandTimeout = 600 };
                        dataReader = command.ExecuteReader(CommandBehavior.SingleRow);
                        while (dataReader.Read())
                        {
                            dataSaver.PathToLog = string.Format(@"{0}\", dataReader["PathToLog"]);
                        }
                        dataReader.Close();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceInformation("GetLogPath was failed on server: {0}. Error: {1}",
                            dataSaver.Server, ex);
                    }
                    Trace.TraceInformation("Log path for server {0} == '{1}'", dataSaver.Server, dataSaver.PathToLog);
                }
                if (dataReader != null)
                    dataReader.Close();

                Trace.TraceInformation("Getting information for server: {0}", dataSaver.Server);
                // The local script file is read from disk each time. When the file is missing, an
                // error is written, traceInfo stays empty, and the trace query below is skipped.
                string path = Funcs.GetLocalFilePath(ResourceStrings.ResourceText44());

                var traceInfo = new StringBuilder();
                if (File.Exists(path))
                {
                    try
                    {
                        var sr = new StreamReader(path, Encoding.Default);
                        try
                        {
                            // A known log path triggers line-by-line processing; otherwise the
                            // file is appended verbatim and no version markers are parsed.
                            if (!string.IsNullOrEmpty(dataSaver.PathToLog))
                            {
                                string replString = string.Format(CommonResources.STR_PATH_TO_LOG_NOT_FOUND_TEMPLATE, dataSaver.PathToLog);
                                // The do-while reads at least one line, so an empty file still
                                // appends a single line break.
                                do
                                {
                                    var tmpString = sr.ReadLine();
                                    if (!string.IsNullOrEmpty(tmpString))
                                    {
                                        // A line containing both markers, compared
                                        // case-insensitively, is replaced as a whole with the
                                        // template filled with the resolved log path.
                                        if (tmpString.ToLower().Contains(CommonResources.STR_PATH_TO_LOG_NOT_FOUND.ToLower()) && tmpString.ToLower().Contains(ResourceStrings.ResourceText46().ToLower()))
                                        {
                                            tmpString = replString;

                                        }

                                        // Lines with the parse-error marker can update
                                        // TraceLogVersion. This must finish before
                                        // StartEllavanTraceIfNecessary compares versions.
                                        if (tmpString.ToLower().Contains(CommonResources.STR_ERROR_PARSING_TRACE_50.ToLower()))
                                        {
                                            ParseErrorLog(tmpString);
                                        }
                                    }
                                    // Every line, empty ones included, is appended with CRLF so
                                    // the script keeps its line structure.
                                    traceInfo.Append(string.Format("{0}\r\n", tmpString));
                                } while (!sr.EndOfStream);
                            }
                            else
                            {
                                traceInfo.Append(sr.ReadToEnd());
                            }
                        }
                        finally
                        {
                            sr.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        sqlDumper.swErr.WriteLine(ex.Message);
                    }
                }
                else
                {
                    sqlDumper.swErr.WriteLine(CommonResources.ERR_MAIN, Messages.GetMessage31());
                }

                string select = SelectExcludeExtendedPropsSql(traceInfo.ToString());

                Trace.TraceInformation("Select from get_trace_info.sql for server {0}: {1}", dataSaver.Server, select);

                // Runs after the script loop, so any version parsed from the file is already in
                // TraceLogVersion.
                bool traceWasStarted = StartEllavanTraceIfNecessary();

                try
                {
                    if (!string.IsNullOrEmpty(select))
                    {
                        // Each row overwrites the dumper trace fields, and a TraceFileCount that
                        // cannot be parsed keeps the earlier count.
                        dataReader = new SqlCommand(select, connection.SqlConnection) { CommandTimeout = 600 }.ExecuteReader(CommandBehavior.SingleRow);
                        while (dataReader.Read())
                        {
                            sqlDumper.traceName = dataReader[CommonResources.Tracename].ToString();
                            sqlDumper.traceFilterName = dataReader[CommonResources.Tracefiltername].ToString();
                            sqlDumper.traceFilterStmtName = dataReader["TraceFilterStmtName"].ToString();

                            try
                            {
                                sqlDumper.traceFileCount = Convert.ToInt32(dataReader["TraceFileCount"].ToString());
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceWarning("GetTraceProps: {0}", ex);
                            }

                            // The disabled-trace message goes to the error stream only when this
                            // run did not start a trace and an earlier snapshot session exists.
                            if (dataReader["TraceDbStatus"].ToString() == "stopped" || dataReader["TraceFilterStatus"].ToString() == "stopped")
                            {
                                Trace.TraceWarning("GetTraceProps DisableEllavanTrace network_trace_id is not found on server {0}", dataSaver.Server);                                
                                if (!traceWasStarted && ServerSessionFunctions.GetPreviousSessionWithSnapshot(dataSaver.SaveToDir, dataSaver.Session) != null)
                                        sqlDumper.swErr.WriteLine(CommonResources.STR_AUDIT_TRACE_DISABLE, dataSaver.Server.Name);
                            }

                            if (dataReader["TraceAlreadyExists"].ToString() == "stopped")
                            {
                                Trace.TraceWarning("Stop Trace: server {0}", dataSaver.Server);
                            }
                        }
                        dataReader.Close();
                        Trace.TraceInformation("Created Trace for server {0}", dataSaver.Server);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("{0}: {1}", dataSaver.Server, ex));
                    sqlDumper.swErr.WriteLine(ex.Message);
                }
                Trace.TraceInformation("Get Trace Config - for server {0}: {1}, {2}, {3}",
                    dataSaver.Server, sqlDumper.traceName, sqlDumper.traceFilterName, sqlDumper.traceFilterStmtName);

                dataReader.Close();
            }
        }

        /// <summary>
        /// Returns the script unchanged for servers outside an availability group. For group
        /// members, three target path fragments are replaced with log-path fragments that include
        /// the group id, for example logPathDefaultStart followed by the group id and pathSuffix.
        /// </summary>
        private string SelectExcludeExtendedPropsSql(string select)
        {
            if (!dataSaver.Server.IsAgMember) return select;

            var groupId = dataSaver.Server.GroupId;
            return select.Replace(Sql.targetPathStart, string.Format("{0}{1}{2}", Sql.logPathDefaultStart, groupId, Sql.pathSuffix))
                            .Replace(Sql.targetPathDefault, string.Format("{0}{1}{2}", Sql.logPathDefaultForAg, groupId, Sql.pathSuffix))
                            .Replace(Sql.targetPathDefaultOld, string.Format("{0}{1}{2}", Sql.logPathDefaultForAgOld, groupId, Sql.pathSuffix));

        }

        /// <summary>
        /// Removes the two marker strings from the line and trims it. A remainder such as "5" sets
        /// TraceLogVersion to 5; a non-numeric remainder leaves the version unchanged.
        /// </summary>
        private void ParseErrorLog(string tmpString)
        {
            try
            {
                string ver = tmpString.Replace(ResourceStrings2.GetString(-49771758), string.Empty).Replace(CommonResources.STR_ERROR_PARSING_TRACE_50, string.Empty).Trim();
                tmpString = ver;
                int newErr;
                if (int.TryParse(tmpString, out newErr))
                {
                    dataSaver.TraceLogVersion = newErr;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("error: {0}", ex);
            }
        }

        /// <summary>
        /// Returns true only when the start script was found, not empty, and executed. Missing
        /// files and any exception give false, and exceptions are traced.
        /// </summary>
        private bool StartEllavanTraceIfNecessary()
        {
            bool traceWasStarted = false;

            try
            {
                var sessions = ServerSessionFunctions.GetExistingServerSessions(saveToPath, moiGuid, dataSaver.Server);

                // Skips when fewer than two sessions exist or when the next-to-last session has
                // the current version. With sessions at versions 3 and 4 and a current version of
                // 4, the next-to-last is 3, so the script runs.
                if (sessions.Count < 2 || sessions[sessions.Count - 2].ServerTrace.Version == dataSaver.TraceLogVersion)
                {
                    Trace.TraceInformation("StartEllavanTrace skipped (previous ServerTrace Version equal to current server version) on server {0}", dataSaver.Server);
                    return traceWasStarted;
                }

                string ellavanStartScript = Funcs.GetLocalFilePath(Queries.FILE_TRACE_ELLAVAN_START);
                // A missing script file is treated like an empty one, and no command is sent.
                var startSql = File.Exists(ellavanStartScript) ? File.ReadAllText(ellavanStartScript) : string.Empty;

                if (!string.IsNullOrEmpty(startSql))
                {
                    using (var sqlConnectionWrapper = connectionFactory.CreateConnection(dataSaver.Server))
                    {
                        sqlConnectionWrapper.Open();
                        // The script runs on its own connection with a 180-second timeout,
                        // separate from the caller's open connection.
                        var cmd = new SqlCommand
                        {
                            Connection = sqlConnectionWrapper.SqlConnection,
                            CommandTimeout = 180,
                            CommandType = CommandType.Text,
                            CommandText = startSql
                        };
                        cmd.ExecuteNonQuery();
                    }

                    traceWasStarted = true;
                    Trace.TraceInformation("StartEllavanTrace was on server {0}", dataSaver.Server);
                }
                else
                {
                    Trace.TraceInformation("StartEllavanTrace file is not loaded on server {0}", dataSaver.Server);
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError(string.Format("{0}: {1}", dataSaver.Server, exc));
            }

            return traceWasStarted;
        }

    }

}
