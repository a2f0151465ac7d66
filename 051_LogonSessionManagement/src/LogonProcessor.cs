/*
 * Takes event log records, either parsed from text lines or read from a gzip file, and passes each
 * one to the classifier to get an EventType, then runs the handler stored for that type. Logon
 * records are turned into logon events by the mapper and written only when there is no filter or
 * the filter matches. Logoff records become plain records and are always written. All output goes
 * through one writer: Commit flushes it and disposal disposes it, so Commit must come before
 * Dispose.
 */
using LogonSessionManagement.Common;
using LogonSessionManagement.Events;
using LogonSessionManagement.Interfaces;
using System;
using System.Collections.Generic;

internal sealed class LogonProcessor : DisposableObject, ILogonProcessingSession
{
    internal readonly IEventFactory<EventLogRecord> Mapper;
    internal readonly IEventTypeResolver<EventLogRecord> Classifier;
    internal readonly IEventLogWriter Writer;
    internal readonly IEventMatcher Filter;

    public LogonProcessor(IEventTypeResolver<EventLogRecord> classifier,
        IEventFactory<EventLogRecord> logonRecords, IEventLogWriter writer, IEventMatcher filter)
    {
        Filter = filter;
        Classifier = classifier;
        Mapper = logonRecords;
        Writer = writer;
    }

    /// <summary>
    /// Built on the first call to GetHandlers and reused for every record after that.
    /// </summary>
    IDictionary<EventType, Action<EventLogRecord>> _eventActions;

    internal IDictionary<EventType, Action<EventLogRecord>> GetHandlers()
    {
        if (_eventActions == null)
        {
            _eventActions = new Dictionary<EventType, Action<EventLogRecord>>();
            InitializeHandlers(_eventActions);
        }
        return _eventActions;
    }

    protected void InitializeHandlers(IDictionary<EventType, Action<EventLogRecord>> actions)
    {
        // Unknown gets a no-op handler, so records with unrecognized IDs are skipped instead of
        // making the lookup in RegisterEvent throw KeyNotFoundException.
        actions[EventType.Unknown] = (v) => { };
        actions[EventType.Logon] = HandleLogon;
        actions[EventType.Logoff] = HandleLogoff;
    }

    void HandleLogon(EventLogRecord src)
    {
        ILogonEvent destination = Mapper.CreateEvent(src);

        // A null filter means no filtering, so every mapped logon event is written.
        if (Filter == null || Filter.Matches(destination))
            Writer.WriteLogonEvent(destination);
    }

    void HandleLogoff(EventLogRecord src)
    {
        EventRecord destination = Mapper.CreateRecord(src);
        Writer.Write(destination);
    }

    public void RegisterEvent(string eventLogText)
    {
        EventLogRecord record = EventLogRecord.Parse(eventLogText, true);

        RegisterEvent(record);
    }

    protected override void ReleaseManagedResources()
    {
        // The processor owns the writer, so disposing the processor disposes the writer too.
        Writer.Dispose();
        base.ReleaseManagedResources();
    }

    public void RegisterFile(string path)
    {
        string last = null;
        // Lines are parsed and dispatched one by one in file order, and nothing is flushed here;
        // Commit does the flushing.
        foreach (var rec in new GzipLineReader(path))
        {
            last = rec;
            this.RegisterEvent(last);
        }
           
    }

    /// <summary>
    /// Commit import process
    /// </summary>
    public void Commit()
    {
        Writer.Flush();
    }

    public void RegisterEvent(EventLogRecord record)
    {
        EventType eventType = Classifier.ResolveEventType(record);
        // A type the classifier returns without a registered handler would throw
        // KeyNotFoundException; all three EventType values that the classifier returns have
        // handlers.
        GetHandlers()[eventType](record);
    }
}
