/*
 * Accumulates usage counters for one server from snapshot details and sends them when enough time
 * has passed. The constructor fills the identity fields of a CounterStats and registers one
 * handler per handled DetailsType. The public ProcessDetail dispatches each Detail through that
 * map: it records version and edition, sums the database count and size, and counts Windows groups
 * apart from other logins. SendCounters reads the totals accumulated so far, so details processed
 * after a send are left out of it.
 */
using Ellavan.SQLA.Helper.CS.Counters;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.CollectConfig;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Common.Details;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Text;

internal sealed class ServerSnapshotProcessor : ISnapshotDetailProcessor
{
    /// <summary>
    /// Maps a detail type to a handler that casts the Detail to its concrete class; types with no
    /// entry are ignored.
    /// </summary>
    private readonly Dictionary<DetailsType, Action<Detail>> _actions = new Dictionary<DetailsType, System.Action<Detail>>();

    private readonly CounterStats _stats = new CounterStats();
    private readonly TaskInfo _job;
    /// <summary>
    /// Kept as a float so that fractional MB sizes add up without rounding per database; it is
    /// rounded only once, in SendCounters.
    /// </summary>
    private float _databaseTotalSize;
    private readonly IServer _server;

    public ServerSnapshotProcessor(TaskInfo job, IServer server)
    {
        _job = job;
        _server = server;

        _stats.ProductId = 5.ToString();
        _stats.MonitoringPlan = job.ManagedObjectGuid;
        // ScopeItem is the Id of the item that the job's scope provider returns for this server.
        _stats.ScopeItem = job.ScopeProvider.GetItem(server).Id;

        CreateActions();
    }

    private void CreateActions()
    {
        // Each cast assumes the Detail carrying that detailsType is of the matching class; a
        // mismatch throws InvalidCastException.
        _actions.Add(DetailsType.Server_Instance, item => ProcessDetail((ServerInstanceDetail)item));
        _actions.Add(DetailsType.Database, item => ProcessDetail((DatabaseDetail)item));
        _actions.Add(DetailsType.Login, item => ProcessDetail((LoginDetail)item));
    }

    public void ProcessDetail(Detail detail)
    {
        if (_actions.ContainsKey(detail.detailsType))
            _actions[detail.detailsType](detail);
    }

    public void SendCounters()
    {

        try
        {
            // Convert.ToInt32 on a float rounds to nearest with ties to even, so 1536.5 becomes
            // 1536 and 1537.5 becomes 1538. A total above int range throws OverflowException,
            // which the catch below handles.
            _stats.Counters.DatabaseTotalSize = Convert.ToInt32(_databaseTotalSize);

            PrintCounters();

            CountersCollectInfoProvider countersCollectLogStore = new CountersCollectInfoProvider(_job);

            DateTime currentDateTime = DateTime.UtcNow;
            //check LastCounterTime
            DateTime lastTime = countersCollectLogStore.Load(_server).LastTime;
            int collectInterval = _job.CountersConfiguration.CollectInterval;
            // CollectInterval is compared against TotalMinutes, so it is read as minutes. For
            // example, with an interval of 60, a last time of 10:00 and a current time of 10:45,
            // 45 < 60 and the send is skipped.
            if ((currentDateTime - lastTime).TotalMinutes < collectInterval)
                Trace.TraceInformation(
                    string.Format("Check counters collect date: lastTime={0}, collectInterval={1}. Counters sending skipped",
                                  lastTime, collectInterval));
            else
            {
                Trace.TraceInformation(
                    string.Format("Check counters collect date: lastTime={0}, collectInterval={1}. Sending counters...",
                                  lastTime, collectInterval));

                // The last time is stored before Send runs. If Send throws, the time has still
                // moved forward, and the next send waits a full interval.
                countersCollectLogStore.UpdateLastTime(_server, currentDateTime);

                new CountersSender().Send(_stats);
            }
        }
        catch (Exception e)
        {
            // Any exception from loading, converting or sending is logged as a warning and not
            // rethrown.
            Trace.TraceWarning(string.Format("Can't send counters. Exception occured: {0}", e));
        }
    }

    private void ProcessDetail(ServerInstanceDetail detail)
    {
        _stats.SystemInformation.Version = detail.server_version;
        _stats.SystemInformation.Edition = detail.server_edition;
    }

    private void ProcessDetail(DatabaseDetail detail)
    {
        _stats.Counters.DatabaseCount += 1;
        _databaseTotalSize += GetSize(detail.database_size);
    }

    private void ProcessDetail(LoginDetail detail)
    {
        LoginDetail loginDetail = detail;
        // This is an exact, case-sensitive match; every other type_desc value counts as a login.
        if (loginDetail.type_desc == "WINDOWS_GROUP")
        {
            _stats.Counters.GroupsCount += 1;
        }
        else
            _stats.Counters.LoginsCount += 1;
    }

    private float GetSize(string strsize)
    {
        var temp = strsize;
        // Strips " MB" and parses with the invariant culture, so "1024.50 MB" gives 1024.5
        // regardless of the machine's locale. Text with any other suffix makes float.Parse throw
        // FormatException.
        float size = float.Parse(temp.Replace(" MB", String.Empty), CultureInfo.InvariantCulture);

        return size;
    }

    private void PrintCounters()
    {
        Trace.TraceInformation("Counter Stats for Collect Task: " + _server.Id);

        StringBuilder strBuild = new StringBuilder();
        strBuild.AppendLine();
        strBuild.AppendLine("Version: " + _stats.SystemInformation.Version);
        strBuild.AppendLine("Edition: " + _stats.SystemInformation.Edition);
        strBuild.AppendLine(string.Format("DatabaseCount: {0}", _stats.Counters.DatabaseCount));
        strBuild.AppendLine(string.Format("DatabaseTotalSize: {0}", _stats.Counters.DatabaseTotalSize));
        strBuild.AppendLine(string.Format("LoginsCount: {0}", _stats.Counters.LoginsCount));
        strBuild.AppendLine(string.Format("GroupsCount: {0}", _stats.Counters.GroupsCount));

        Trace.TraceInformation(strBuild.ToString() ?? string.Empty);
    }
}
