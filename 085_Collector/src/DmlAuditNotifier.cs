/*
 * Feeds DML audit changes to the change-notifier base class through one DMLAuditCollector per
 * single server taken from the task's scope. The constructor builds the collectors, and the set of
 * servers the base class iterates is exactly the set of collector keys. When the task's trigger is
 * enabled, OnStarting runs each server's Collect against that server's newest saved session, with
 * at most ten running at a time. GetChangeDetails later reads back what a collector gathered and
 * turns each SQLChange into a ChangeContext.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Collector.Omits;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.Properties;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.CollectConfig;
using System;
using System.Collections.Generic;
using Ellavan.SQLA.Library.DMLAudit;
using Ellavan.SQLA.Library.Common;
using System.Linq;
using Ellavan.SQLA.Library.Helpers;
using System.Diagnostics;
using System.IO;
using System.Threading;

internal sealed class DmlAuditNotifier : ChangeNotifierBase
{
    /// <summary>
    /// Keyed by the same IServer instances that GetServers returns, so GetChangeDetails can index
    /// it directly; a server not in this dictionary would make the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<IServer,DMLAuditCollector> _collectors =new Dictionary<IServer, DMLAuditCollector>();
    public DmlAuditNotifier(TaskInfo transferObject, IHealthProvider healthProvider,
        AuditNodeBuffer auditNodeBuffer, ConnectionFactory connectionFactory,
        INodePatcher nodePatcher, IEnumerable<OmitElement> omits, Ellavan.Spa.Common.CancellationToken cancellationToken)
        : base( transferObject, healthProvider, auditNodeBuffer, connectionFactory, nodePatcher, omits, cancellationToken)
    {
        var servers = transferObject.ScopeProvider.GetSingleServers();
        // One provider instance is shared by every collector.
        var collectInfoProvider = new DmlCollectInfoProvider(transferObject);
        foreach (var server in servers)
        {
            _collectors.Add(server, new DMLAuditCollector(server.Name, transferObject, collectInfoProvider, Events, connectionFactory, cancellationToken));
        }
    }

    protected override IEnumerable<IServer> GetServers()
    {
        return _collectors.Keys;
    }

    protected override string CreateTempFolderPath()
    {
        return Path.Combine(Task.GetBuffersPath(), "ChangeEventConsumer.ContextInfo");
    }

    protected override OmitActionType GetOmitAction() => OmitActionType.Dml;

    public const string TaskId = "DML";

    public override string NotifierId => TaskId;

    protected override void OnStarting()
    {
        // With the trigger disabled, no collection runs at startup.
        if (!TaskInfoHelper.IsTriggerEnabled(Task))
        {
            return;
        }

        var sessions = new HashSet<IAsyncResult>();
        var queue = new Queue<IServer>(_collectors.Keys);
        const int MaxThreadCount = 10;
        // Loops until every queued server has been started and every started worker has completed,
        // polling once per second; the inner loop starts workers only while fewer than ten are
        // outstanding.
        while (queue.Any() || sessions.Any())
        {
            for (var i = 0; i < Math.Min(MaxThreadCount - sessions.Count, queue.Count); i++)
            {
                var server = queue.Dequeue();
                var session = GetSession(server.Name);
                // A server with no saved session is dropped rather than re-queued, so it gets no
                // collection in this run.
                if (session == null)
                    continue;
                Action worker = () => { _collectors[server].Collect(session); };
                sessions.Add(worker.BeginInvoke(null, null));
            }
            Thread.Sleep(1000);
            // Completed async results are pruned so their slots free up on the next pass.
            sessions.RemoveWhere(s=>s.IsCompleted);
        }

    }

    protected override IEnumerable<ChangeContext> GetChangeDetails(IServer server)
    {
        var collector = _collectors[server];
        // The collector's stored info is loaded immediately, while each change is wrapped with its
        // server by the base class's CreateItem only when the sequence is enumerated.
        return LoadServerChanges(collector).Select(c=>CreateItem(server,c));
    }

    private IEnumerable<SQLChange> LoadServerChanges(DMLAuditCollector collector)
    {
        var consumers = collector.LoadCollectedInfo();
        return consumers;
    }

    private ServerSession GetSession(string serverFullName)
    {
        try
        {
            var sessions = ServerSessionFunctions.GetExistingServerSessions(Task.LocalSavePath, Task.ManagedObjectGuid, serverFullName);
            // Sorting by StartTime in ascending order makes the last element the newest session,
            // and an empty list yields null.
            sessions.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
            return sessions.LastOrDefault();
        }
        catch (Exception ex)
        {
            // A failure is logged and reported as a target error for this server, and the caller
            // then receives null, so that server is skipped.
            Trace.TraceError($"{NotifierId}: Error load session for{serverFullName} : {ex}");
            Events.WriteTargetErrorEvent(serverFullName,
                string.Format(EventLogResources.PROCESSING_SERVER_ERROR, serverFullName), ex);
        }
        return null;
    }
}
