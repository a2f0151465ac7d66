/*
 * Collects on-demand audit changes for the servers in a task's scope. The constructor builds one
 * DataSaver per server and AG endpoint, and every override works from that map. OnStarting runs a
 * snapshot collection job over the savers and finalizes their sessions. After that,
 * GetChangeDetails loads DDL changes by comparing the previous session's snapshot with the current
 * one, and loads DML changes from the session's trace output. OnFinished prunes old session
 * folders. Failures are turned into error events instead of being thrown, except cancellation,
 * which always propagates.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.SQLA.Collector.Omits;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.ChangeBuilder;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.DMLAudit;
using Ellavan.SQLA.Library.Properties;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLTrace;
using SQLChange = Ellavan.SQLA.Library.Common.SQLChange;

internal sealed class SessionSaveTask : ChangeNotifierBase
{
    /// <summary>
    /// Filled once in the constructor and never changed after that. Its keys decide which servers
    /// are reported, and its values are used by the snapshot, save and cleanup steps.
    /// </summary>
    private readonly Dictionary<IServer, DataSaver> dataSavers;

    public SessionSaveTask(TaskInfo task,
        IHealthProvider healthProvider,
        AuditNodeBuffer nodeBuffer,
        ConnectionFactory connectionFactory,
        INodePatcher nodePatcher,
        IEnumerable<OmitElement> omits,
        CancellationToken cancelToken)
        : base(
            task,
            healthProvider,
            nodeBuffer,
            connectionFactory,
            nodePatcher,
            omits,
            cancelToken
        )
    {
        dataSavers = GetAllDataSavers(task);
    }

    protected override IEnumerable<IServer> GetServers()
    {
        // A server that has IsAgMember set but not IsAgEndPoint is left out here. It still has a
        // DataSaver, so it is snapshotted, saved and cleaned up.
        return dataSavers.Keys.Where(s => s.IsAgEndPoint || !s.IsAgMember);
    }

    protected override string CreateTempFolderPath()
    {
        return Task.GetBuffersPath();
    }

    protected override OmitActionType GetOmitAction()
    {
        return OmitActionType.Changes;
    }

    public const string TaskId = Constants.OnDemandAuditingTaskType;

    public override string NotifierId => TaskId;

    protected override string GetProcessorId()
    {
        return Constants.SessionSaveProcessorId;
    }

    protected override void OnFinished()
    {
        ManageSessionFolders(dataSavers, Events);
    }

    /// <summary>
    /// The snapshot job must run before SaveSessions, because saving with finalize closes the
    /// sessions the job filled. Any failure other than cancellation is traced and logged as an
    /// event, then swallowed, so the task goes on without rethrowing.
    /// </summary>
    protected override void OnStarting()
    {
        try
        {
            var loader = new SnapshotCollectionJob(Task, dataSavers.Values.ToList(), Events, Connections, CancelToken);
            loader.Execute();

            // When no servers are in scope, a warning event about the empty managed object is
            // written.
            if (dataSavers.Count == 0)
            {
                CreatePatchDirIfNotExist();
            }

            SaveSessions(finalize: true);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Trace.TraceError(Constants.LoadChangesFailed, ex.Message, ex.StackTrace);
            Events.WriteErrorEvent(EventLogResources.LoadChangesFailed, ex);
        }
    }

    protected override IEnumerable<ChangeContext> GetChangeDetails(IServer server)
    {
        // The indexer throws KeyNotFoundException for a server that was not added in the
        // constructor.
        var dataSaver = dataSavers[server];
        return LoadChanges(dataSaver);
    }

    /// <summary>
    /// Makes two passes: first over all scope servers, then over the AG endpoints. Each pass
    /// creates the server's session directory. A server found in both passes keeps the DataSaver
    /// from the first pass, but CheckOnSesssions runs on it a second time.
    /// </summary>
    private static Dictionary<IServer, DataSaver> GetAllDataSavers(TaskInfo task)
    {
        var dataSavers = new Dictionary<IServer, DataSaver>();

        //create datasavers
        foreach (var server in task.ScopeProvider.GetAllServers())
        {
            var dir = ServerSessionFunctions.GetAndCreateServerSessionDir(task.LocalSavePath, task.ManagedObjectGuid, server);
            if (!dataSavers.ContainsKey(server))
            {
                dataSavers.Add(server, new DataSaver(server, dir));
            }

            dataSavers[server].CheckOnSesssions();
        }


        //load info about dataSavers from endpoints
        foreach (var endPoint in task.ScopeProvider.GetAgEndPoints())
        {
            var dir = ServerSessionFunctions.GetAndCreateServerSessionDir(task.LocalSavePath, task.ManagedObjectGuid, endPoint);
            if (!dataSavers.ContainsKey(endPoint))
            {
                dataSavers.Add(endPoint, new DataSaver(endPoint, dir));
            }

            dataSavers[endPoint].CheckOnSesssions();
        }


        return dataSavers;
    }

    /// <summary>
    /// Every saver is saved, including the ones that GetServers leaves out.
    /// </summary>
    private void SaveSessions(bool finalize)
    {
        foreach (var pair in dataSavers)
        {
            pair.Value.SaveSession(finalize);
        }
    }

    /// <summary>
    /// Manages old session folders of the given data savers.
    /// </summary>
    /// <param name="dataSavers">Data savers whose directories hold the session folders.</param>
    /// <param name="eventLog">An EventWriter instance for logging corresponding events and errors.</param>
    private static void ManageSessionFolders(Dictionary<IServer, DataSaver> dataSavers, EventWriter eventLog)
    {
        // The try block wraps the whole loop. If one directory fails, the remaining savers are not
        // cleaned up. The failure is logged as a warning and a trace error and is not rethrown.
        try
        {
            foreach (var dataSaver in dataSavers.Values)
            {
                var sessionDirectory = dataSaver.SaveToDir;
                ServerSessionFunctions.ManageOldSessions(sessionDirectory);
            }
        }
        catch (Exception ex)
        {
            eventLog.WriteWarningEvent(EventLogResources.MO_NET_PATH_NOT_AVAILABLE, ex);
            Trace.TraceError(LogContext.GetPrefix() + Constants.ERROR_CLEANUP_FAILED + ex.Message);
        }
    }

    #region Load changes
    private IEnumerable<ChangeContext> LoadChanges(DataSaver dataSaver)
    {
        // The cancellation check comes before any file access, so a cancelled run reads nothing.
        CancelToken.ThrowIfCancellationRequested();
        var records = new List<ChangeContext>();

        try
        {
            var ddlChangesLog = dataSaver.SnapshotFullName;
            var snapshot = string.Empty;
            // If no earlier session has a snapshot, snapshot stays empty and the DDL comparison
            // further down is skipped.
            var previousSession = ServerSessionFunctions.GetPreviousSessionWithSnapshot(
                dataSaver.SaveToDir,
                dataSaver.Session);

            if (previousSession != null)
            {
                snapshot = Path.Combine(dataSaver.SaveToDir, previousSession.Snapshot);
            }

            foreach (string error in dataSaver.GetErrorsText())
            {
                if (string.IsNullOrEmpty(error))
                {
                    continue;
                }

                string trimmed = error.Trim();
                // The audit-disable warning for this server is hidden only when there is no
                // previous session with a snapshot. All other non-empty errors are always written
                // as target events.
                if (previousSession != null || !trimmed.Contains(TraceCollector.GetAuditDisableWarning(dataSaver.Server.Name)))
                {
                    Events.WriteTargetErrorEvent(dataSaver.Server, trimmed);
                }
            }

            // Non-endpoint members return here, after their errors have been reported but before
            // any change is loaded.
            if (dataSaver.Server.IsAgMember && !dataSaver.Server.IsAgEndPoint)
            {
                //if server is not endpoint, skip it
                return records;
            }

            // ddlChangesLog is the current session's snapshot file. If it is missing, one event is
            // written and nothing is returned.
            if (!File.Exists(ddlChangesLog))
            {
                Events.WriteTargetErrorEvent(dataSaver.Server, Constants.NO_DATA_FOR_COLLECTING);
                return records;
            }

            if (!string.IsNullOrEmpty(snapshot))
            {
                try
                {
                    // LoadChangesInternal returns a lazy sequence. AddRange enumerates it inside
                    // this try, so failures in the builder or in MakeRecord are caught here. A DDL
                    // failure is reported for this server, and the DML step still runs for
                    // non-members.
                    records.AddRange(LoadChangesInternal(dataSaver, snapshot, ddlChangesLog, CancelToken));
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format(
                        Constants.ERROR_OCCURRED_WHILE_COLLECTING_FOR_SERVER, dataSaver.Server, ex));
                    Events.WriteTargetErrorEvent(dataSaver.Server, EventLogResources.CANT_LOAD_DDL_BUFFER + ex.Message);
                }
            }

            // Endpoints (members that got this far) return only their DDL changes, and DML loading
            // is skipped.
            if (dataSaver.Server.IsAgMember)
            {
                return records;
            }

            var session = dataSaver.Session;
            if (session != null)
            {
                var instance_name = dataSaver.Server.Name;
                // The DML changes log directory is looked up by instance name. The trace log and
                // the triggers file come from the current session.
                var dmlChangesLogPath = ServerSessionFunctions.GetServerSessionDir(Task.LocalSavePath, Task.ManagedObjectGuid, instance_name);
                var traceLog = session.TraceLog;
                var dmlBufferPath = session.DMLAuditInfo.TriggersFileName;
                var changes = DMLAuditCollector.LoadCollectedInfoFromTrace(
                    traceLog,
                    dmlBufferPath,
                    instance_name,
                    dmlChangesLogPath,
                    CancelToken);
                records.AddRange(changes.Select(c => CreateItem(dataSaver.Server, c)));
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Events.WriteTargetErrorEvent(dataSaver.Server, ex.Message);
        }

        return records;
    }

    /// <summary>
    /// The builder compares the previous snapshot with the current one, using the session trace
    /// logs. An instance name is passed only for AG endpoints; for other servers it is null.
    /// </summary>
    private IEnumerable<ChangeContext> LoadChangesInternal(
        DataSaver dataSaver,
        string ddlSnapshot,
        string ddlChangesLog,
        CancellationToken cancelToken)
    {
        var ddlChangesBuilder = new DdlChangesBuilder(
            ddlSnapshot,
            ddlChangesLog,
            cancelToken
        );

        var sessionsLogsList = GetSessionsLogsList(dataSaver);
        string instanceName = null;
        if (dataSaver.Server.IsAgEndPoint)
        {
            instanceName = dataSaver.Server.Name;
        }

        IEnumerable<Tuple<string, SQLChange>> changes = ddlChangesBuilder.MakeChanges(sessionsLogsList,
            instanceName);

        return changes.Select(c => MakeRecord(dataSaver.Server, c));
    }
    #endregion
    /// <summary>
    /// A non-member server gives one entry: its own name and its trace log. A member's directory is
    /// scanned by subdirectory. For example, two subdirectories that each hold a last session give
    /// two entries, each with the session's server name and the full path to its trace log.
    /// Subdirectories with no session are skipped.
    /// </summary>
    private List<Tuple<string, string>> GetSessionsLogsList(DataSaver dataSaver)
    {
        List<Tuple<string, string>> sessionsLogsList = new List<Tuple<string, string>>();
        ServerSession session;
        IServer server = dataSaver.Server;

        if (!server.IsAgMember)
        {
            sessionsLogsList.Add(new Tuple<string, string>(server.Name, dataSaver.TraceLogFullName));
        }
        else
        {
            string ddlChangesDir = dataSaver.SaveToDir;
            foreach (string sessionPath in Directory.EnumerateDirectories(ddlChangesDir))
            {
                session = ServerSessionFunctions.GetLastSession(sessionPath);
                if (session != null)
                {
                    sessionsLogsList.Add(
                        new Tuple<string, string>(
                            session.ServerName,
                            Path.Combine(sessionPath, session.TraceLog))
                    );
                }
            }
        }

        return sessionsLogsList;
    }


    private ChangeContext MakeRecord(IServer server, Tuple<string, SQLChange> changeObject)
    {
        // When a change has no server name, the saver's own server name is used. The item info is
        // always looked up by the saver's server, even when Item1 names another server.
        string whoWhat = string.IsNullOrEmpty(changeObject.Item1) ? server.Name : changeObject.Item1;
        var record = new ChangeContext();
        record.SetServerName(whoWhat);
        record.SetItemInfo(Task.ScopeProvider.GetItem(server));
        record.SetChange(changeObject.Item2);
        return record;
    }

    private void CreatePatchDirIfNotExist()
    {
        List<string> directories = new List<string>();

        var pathChanges = GetPatchDirectory();
        directories.Add(pathChanges);
        Events.WriteWarningEvent((EventLogResources.MO_NOT_CONTAIN_ELEMENTS));
    }

    /// <summary>
    ///     Resolves the location to save patch changes to, which is data save location together with changes and object guid.
    /// </summary>
    /// <returns>A file system path </returns>
    private string GetPatchDirectory()
    {
        var path = Task.LocalSavePath;
        // The path is built from LocalSavePath, then the changes name, the object GUID, the patch
        // label and the schedule label, in that order.
        path = Funcs.Combine(path, Funcs.GetChangesName());
        path = Funcs.Combine(path, Task.ManagedObjectGuid);
        path = Funcs.Combine(path, Constants.PatchLabel);
        path = Funcs.Combine(path, Constants.PatchScheduleLabel);
        return path;
    }
}
