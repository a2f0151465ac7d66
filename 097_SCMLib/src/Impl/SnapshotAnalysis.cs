namespace SCMLib.Impl;

using SCMLib.Agent;
using SCMLib.DatabaseManagement;
using SCMLib.DataCollectors.EventLog;
using SCMLib.EventAnalysis.AuditTypes.ScheduledTasks;
using SCMLib.EventAnalysis.Events;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventLogManagement;
using SCMLib.Omits;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions.Version4;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using SCMLib.WMIObjects;
using System;
using System.Collections.Generic;

/// <summary>
/// Compares a server's two snapshots and runs the plan's audit types over the changes found.
/// </summary>
internal class SnapshotAnalysis
{
    private readonly string m_serverName;
    private readonly Configuration m_cfg;
    private readonly SidTranslator m_sidTranslator;
    private readonly NameResolver m_nameResolver;
    private readonly CustomRegistryKeyList m_ckl;
    private readonly bool m_isTestMode;

    public SnapshotAnalysis(string serverName, Configuration cfg, SidTranslator sidTranslator, NameResolver nameResolver, CustomRegistryKeyList ckl, bool isTestMode)
    {
        m_serverName = serverName;
        m_cfg = cfg;
        m_sidTranslator = sidTranslator;
        m_nameResolver = nameResolver;
        m_ckl = ckl;
        m_isTestMode = isTestMode;
    }

    /// <summary>
    /// Writes one ScEvent per change of an audited type to the sink. onFlush gets the end of the
    /// current session once its changes are written, at most every flushInterval.
    /// </summary>
    public void AnalyseData(ServerSession previous, ServerSession current, string dir, IOutputConveyer<ScEvent> eventSink, Action<DateTime> onFlush, TimeSpan flushInterval, Ellavan.WSA.Common.ICancellationToken cancellationToken, IErrorListener errorListener)
    {
        // The first session of a server has nothing to compare with.
        if (previous == null || current == null || previous.SystemSnapshots.Count == 0 || current.SystemSnapshots.Count == 0)
            return;

        ICollection<string> customKeys = m_ckl != null ? m_ckl.GetRegistryKeys(m_serverName) : new List<string>();
        WMIChangeBuilder builder = new WMIChangeBuilder(m_cfg, previous.LastConfiguration ?? m_cfg, current.Version, m_sidTranslator, m_serverName, customKeys);

        AuditType planAudit = m_cfg != null ? m_cfg.Audit : AuditType.AllSettings;
        List<ExtChange> changes;
        try
        {
            changes = builder.Compare(dir, previous.SystemSnapshots[0], current.SystemSnapshots[0]);
            if (planAudit[ReportFlags.ScheduledTasks])
                AnalyseTaskEvents(dir, current, changes);
        }
        catch (Exception ex)
        {
            errorListener?.Add(new Error(SeverityLevel.Error, m_serverName, ex.Message));
            return;
        }

        DateTime lastFlush = DateTime.UtcNow;
        foreach (ExtChange change in changes)
        {
            cancellationToken?.ThrowIfCancellationRequested();
            if (change.Change == null || !(bool)(change.Audit & planAudit))
                continue;
            eventSink.Write(change.Change);
            if (DateTime.UtcNow - lastFlush >= flushInterval)
            {
                eventSink.Flush();
                lastFlush = DateTime.UtcNow;
            }
        }
        eventSink.Flush();
        onFlush?.Invoke(current.SessionTime != null ? current.SessionTime.End : DateTime.UtcNow);
    }

    /// <summary>
    /// Runs the scheduled tasks audit over the event trace records the session collected (the
    /// period's Security log records), so the snapshot's task changes get who made them and when.
    /// </summary>
    private static void AnalyseTaskEvents(string dir, ServerSession current, ICollection<ExtChange> changes)
    {
        IOutputConveyer<_ParsedEventBase> tasks = new ScheduledTasks().Analyze(new NullOutput<ExtChange>(), changes);
        foreach (EventLogFile log in current.EventLogs)
        {
            if (log.LogName != EcRunnerForEventTraceSession.LogName)
                continue;
            using (IDisposableInputConveyer<string> records = new EtwZipXmlReader(Funcs.Combine(dir, log.FileName)).CreateInput())
            {
                for (string xml = records.Read(); xml != null; xml = records.Read())
                    tasks.Write(ParsedEventBase.ParseXml(xml));
            }
        }
        tasks.Flush();
    }
}
