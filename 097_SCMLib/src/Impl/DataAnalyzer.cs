/*
 * Runs snapshot analysis between the previous and current server sessions held by a DataSaver and
 * sends the resulting events to a sink. Through a callback, it moves the saver's analysed offset
 * forward and persists the session as events are flushed. The first AnalyzeCollectedData overload
 * only looks up the previous session from the save directory and the current session copy, then
 * delegates to the second. The configuration, translators, registry key list and error listener
 * given to the constructor are used only to build and run the SnapshotAnalysis.
 */
using SCMLib.Agent;
namespace SCMLib.Impl;

using SCMLib.DatabaseManagement;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Filters;
using SCMLib.Omits;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions.Version4;
using SCMLib.Streams.Util;
using SCMLib.TaskInfo.Version3;
using System;
using System.Diagnostics.CodeAnalysis;

internal class DataAnalyzer
{
    private readonly Configuration m_cfg;
    private readonly SidTranslator m_sidTranslator;
    private readonly NameResolver m_nameResolver;
    private readonly CustomRegistryKeyList m_ckl;
    private readonly IErrorListener m_errorListener;
    private readonly bool isTestMode;

    public DataAnalyzer(Configuration cfg, SidTranslator jsidTranslator, NameResolver nameResolver, CustomRegistryKeyList ckl, IErrorListener errorListener, bool isTestMode = false)
    {
        m_cfg = cfg;
        m_sidTranslator = jsidTranslator;
        m_nameResolver = nameResolver;
        m_ckl = ckl;
        m_errorListener = errorListener;
        this.isTestMode = isTestMode;
    }

    public void AnalyzeCollectedData(DataSaver saver, IOutputConveyer<ScEvent> eventSink, Ellavan.WSA.Common.ICancellationToken cancellationToken)
    {
        ServerSession previousSession = ServerSessionHelper.GetPreviousSession(saver.SaveToDir, saver.SessionCopy);
        AnalyzeCollectedData(saver, previousSession, eventSink, cancellationToken);
    }

    public void AnalyzeCollectedData(DataSaver saver, ServerSession previous, IOutputConveyer<ScEvent> eventSink, Ellavan.WSA.Common.ICancellationToken cancellationToken)
    {
        string serverName = saver.ServerName;

        ServerSession current = saver.SessionCopy;

        //Get snapshot Autits path
        if (previous != null)
        {
            if (previous.SystemSnapshots.Count > 0)
            {
                Funcs.Combine(saver.SaveToDir, previous.SystemSnapshots[0].FileName);
            }
        }
        if (current != null)
        {
            if (current.SystemSnapshots.Count > 0)
            {
                Funcs.Combine(saver.SaveToDir, current.SystemSnapshots[0].FileName);
            }
        }
        SnapshotAnalysis sAnalyzer = new SnapshotAnalysis(serverName, m_cfg, m_sidTranslator, m_nameResolver, m_ckl, isTestMode);

        SessionPositionUpdate spu = new SessionPositionUpdate(saver);
        // OnEventFlush is passed as the flush callback together with a five-second interval. The
        // saver's directory is passed as the place the session data lives.
        sAnalyzer.AnalyseData(previous, current, saver.SaveToDir, eventSink, spu.OnEventFlush, TimeSpan.FromSeconds(5), cancellationToken, m_errorListener);
    }

    /// <summary>
    /// internal class that is used as 'callback' to save temporary sessions on interaval.
    /// </summary>
    internal class SessionPositionUpdate
    {
        private readonly DataSaver saver;

        public SessionPositionUpdate(DataSaver saver)
        {
            this.saver = saver;
        }

        public void OnEventFlush(DateTime eventTime)
        {
            // The offset only moves forward. With an offset of 10:00:05, a flush at 10:00:03 or
            // 10:00:05 returns without tracing or saving. A flush at 10:00:07 is traced, stored
            // and saved.
            if (saver.AnalizedEventbasedOffset >= eventTime)
            {
                return;
            }

            Tracer.Level level = Tracer.Level.PROGRESS;
            string msg = SCMLib.Properties.ServerSessionSaveMessages.SESSION_SAVED;

            // The message receives the server name, the old offset and the new event time. Both
            // times are converted to local time and formatted with milliseconds using the
            // invariant culture.
            Tracer.TraceFormatInfo(level, msg, saver.ServerName, saver.AnalizedEventbasedOffset.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), eventTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));

            // The new offset is stored on the saver before SaveSession runs.
            saver.AnalizedEventbasedOffset = eventTime;

            saver.SaveSession(true);
        }
    }
}
