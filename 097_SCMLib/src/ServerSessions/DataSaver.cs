/*
 * Accumulates the state of one server monitoring session in a ServerSession object and writes it
 * to a file, named by that session, inside a fixed directory. Callers fill it through pass-through
 * properties and the Add methods. Event positions are merged so that one position per log and
 * server is kept, and it is only replaced by an equal or later one. Event-collection and
 * event-based analysis windows are derived from a previous session. SaveSession and LoadSession
 * share the instance lock, while event logs and positions lock their own collections; disposing
 * saves once more with the end time stamped.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using SCMLib.DataCollectors.EventLog;
using SCMLib.EventLogManagement;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions.Version4;
using SCMLib.TaskInfo.Version3;
using Configuration = SCMLib.TaskInfo.Version3.Configuration;

#endregion

namespace SCMLib.ServerSessions
{
    public sealed class DataSaver : IDisposable
    {
        /// <summary>
        /// LoadSession replaces this field wholesale, so every property reads through it on each
        /// access.
        /// </summary>
        private ServerSession _session;
        /// <summary>
        /// Directory for both the save path and the move in LoadSession; it stays fixed for the
        /// instance's lifetime.
        /// </summary>
        private readonly string _saveToDir;
        /// <summary>
        /// Set only after a successful save in Dispose, so a failed save lets a later Dispose try
        /// again.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Starts a fresh session stamped with this library's file version and tied to the given
        /// node and monitoring plan item. Nothing reaches disk until SaveSession or Dispose.
        /// </summary>
        public DataSaver(string dir, BaseNode node, string itemName, string itemType)
        {
            _saveToDir = dir;
            _session = new ServerSession
            {
                Version = new Version(Funcs.FileVersion.FileVersion),
                Node = node,
                MonitoringPlanItemName = itemName,
                MonitoringPlanItemType = itemType
            };
        }

        public string ServerName
        {
            get { return _session.ServerName; }
        }

        /// <summary>
        /// Recomputed on each read from the current session's FileName, so after LoadSession it
        /// follows the loaded session.
        /// </summary>
        public string SessionFilePath
        {
            get { return Funcs.Combine(SaveToDir, _session.FileName); }
        }

        public string SaveToDir
        {
            get { return _saveToDir; }
        }

        public ServerSession SessionCopy
        {
            get { return Funcs.DeepCopy(_session); }
        }

        public BaseNode Node
        {
            get { return _session.Node; }
            set { _session.Node = value; }
        }
        public Configuration LastConfiguration
        {
            get { return _session.LastConfiguration; }
            set { _session.LastConfiguration = value; }
        }
        /// <summary>
        /// The setter copies the given keys into the session's existing collection instead of
        /// assigning a new one, so a collection obtained from the getter stays attached to the
        /// session.
        /// </summary>
        public ICollection<string> LastCustomRegistryKeys
        {
            get { return _session.LastCustomRegistryKeys; }
            set
            {
                _session.LastCustomRegistryKeys.Clear();
                foreach (string key in value)
                    _session.LastCustomRegistryKeys.Add(key);
            }
        }

        /// <summary>
        /// Write-only. Each non-null entry is cloned, and the clone is merged through
        /// UpdateLastEventInfo, so an entry only replaces a stored position that ranks at or below
        /// it.
        /// </summary>
        public ICollection<LastEventInfo> LastEventLogPositions
        {
            set
            {
                foreach (LastEventInfo info in value)
                {
                    if (info == null)
                        continue;

                    LastEventInfo eventInfo = (LastEventInfo)info.Clone();
                    UpdateLastEventInfo(eventInfo);
                }
            }
        }

        public TimeInterval SnapshotCollectingTime
        {
            get { return _session.SnapshotCollectingTime; }
            set { _session.SnapshotCollectingTime = value; }
        }

        public TimeInterval EventLogsCollectingTime
        {
            get { return _session.EventLogsCollectingTime; }
            set { _session.EventLogsCollectingTime = value; }
        }


        public TimeInterval EventCollectionTime
        {
            get { return _session.EventCollectionTime; }
            set { _session.EventCollectionTime = value; }
        }

        public TimeInterval DataAnalysisTime
        {
            get { return _session.DataAnalysisTime; }
            set { _session.DataAnalysisTime = value; }
        }

        public TimeInterval AnalyzeEventbasedTime
        {
            get { return _session.AnalyzeEventbasedTime; }
            set { _session.AnalyzeEventbasedTime = value; }
        }

        public DateTime AnalizedEventbasedOffset
        {
            get { return _session.AnalizedEventbasedOffset; }
            set { _session.AnalizedEventbasedOffset = value; }
        }

        public SessionStageType SessionStage
        {
            get { return _session.Stage; }
            set { _session.Stage = value; }
        }

        public void AddSystemSnapshot(SystemSnapshotFile snapshotFile)
        {
            _session.SystemSnapshots.Add(snapshotFile);
        }

        public void AddExistingEventLogFile(EventLogFile eventLogFile)
        {
            // Locks the list itself so concurrent adders do not collide; the position update below
            // takes a separate lock on the positions.
            lock (_session.EventLogs)
            {
                _session.EventLogs.Add(eventLogFile);
            }

            // The last event in the new file is offered as a position update, so a file holding
            // only older events leaves the stored position unchanged.
            UpdateLastEventInfo(EventCollectorHelper.GetLastEvent(eventLogFile));
        }

        /// <summary>
        /// Keeps one position per log name and server. It looks up the current entry and swaps in
        /// the update when no position has been recorded yet (Initial) or the comparer ranks the
        /// current entry at or below the update. A lower-ranked update is dropped, and on a tie the
        /// update replaces the stored object.
        /// </summary>
        public void UpdateLastEventInfo(LastEventInfo update)
        {
            lock (_session.LastEventLogPositions)
            {
                LastEventInfo lastEventInfo = _session.GetEventLogPosition(update.LogName, update.ServerName);
                if (lastEventInfo.Position == EventLogPosition.Initial ||
                    new LastEventInfoComparer().Compare(lastEventInfo, update) <= 0)
                {
                    _session.LastEventLogPositions.Remove(lastEventInfo);
                    _session.LastEventLogPositions.Add(update);
                }
            }
        }

        /// <summary>
        /// Holds the same instance lock as LoadSession, so a save never writes a session that is
        /// midway through being replaced. With updateEndTime, SessionTime.End is set to the current
        /// UTC time before writing.
        /// </summary>
        public void SaveSession(bool updateEndTime)
        {


            lock (this)
            {
                if (updateEndTime)
                    _session.SessionTime.End = DateTime.UtcNow;

                ServerSessionLoader.SaveToFile(_session, SessionFilePath);
            }
        }

        /// <summary>
        /// Resumes an earlier session by replacing the held session with Funcs.DeepCopy(ss) under
        /// the instance lock. With updateStartTime, the start is reset to now, and the file saved
        /// under ss's name is moved to the path computed from the replaced session. A failed move
        /// is traced and not rethrown.
        /// </summary>
        public void LoadSession(ServerSession ss, bool updateStartTime)
        {
            lock (this)
            {
                _session = Funcs.DeepCopy(ss);

                if (updateStartTime)
                {
                    _session.SessionTime.Start = DateTime.UtcNow;

                    try
                    {
                        File.Move(Funcs.Combine(SaveToDir, ss.FileName), SessionFilePath);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(
                            "DataSaver: Error occurred removing file for incomplete session {0}: {1}", ss.FileName, ex);
                    }
                }
            }

        }

        /// <summary>
        /// Order matters: the analyze span reads EventCollectionTime.End, which the first call has
        /// just set.
        /// </summary>
        public void SetSessionEventCollectionAndAnalyzeTimings(
            ServerSession prevSession, TimeSpan deltaTime)
        {
            SetSessionEventCollectionSpan(prevSession, deltaTime);
            SetSessionAnalyzeSpan(prevSession);
        }

        /// <summary>
        /// Both bounds are shifted back by deltaTime. Example: the current snapshot ended at 10:05,
        /// the delta is 5 minutes and the previous snapshot started at 09:00, giving a window from
        /// 08:55 to 10:00. With no previous session the window opens at DateTime.MinValue.
        /// </summary>
        private void SetSessionEventCollectionSpan(ServerSession prevSession, TimeSpan deltaTime)
        {
            DateTime endOfSnapshot = _session.SnapshotCollectingTime.End - deltaTime;

            if (prevSession == null)
            {
                _session.EventCollectionTime.Start = DateTime.MinValue;
                _session.EventCollectionTime.End = endOfSnapshot;
            }
            else
            {
                DateTime beginOfSnapshot = prevSession.SnapshotCollectingTime.Start - deltaTime;
                _session.EventCollectionTime.Start = beginOfSnapshot;
                _session.EventCollectionTime.End = endOfSnapshot;
            }
        }

        /// <summary>
        /// With a previous session, event-based analysis resumes where that session's analysis
        /// ended and runs to this session's collection end, and the offset marks the resume point.
        /// Example: previous analysis ended 09:30 and collection ends 10:00, giving 09:30 to 10:00
        /// with offset 09:30. Without a previous session, start, offset and end all equal the
        /// collection end, so the window is empty.
        /// </summary>
        private void SetSessionAnalyzeSpan(ServerSession prevSession)
        {
            if (prevSession != null)
            {
                _session.AnalyzeEventbasedTime.Start = prevSession.AnalyzeEventbasedTime.End;
                _session.AnalizedEventbasedOffset = _session.AnalyzeEventbasedTime.Start;
                _session.AnalyzeEventbasedTime.End = _session.EventCollectionTime.End;
            }
            else
            {
                _session.AnalyzeEventbasedTime.Start = _session.EventCollectionTime.End;
                _session.AnalizedEventbasedOffset = _session.EventCollectionTime.End;
                _session.AnalyzeEventbasedTime.End = _session.EventCollectionTime.End;
            }
        }

        /// <summary>
        /// Traces the stored times in local time in this order: session start, snapshot start and
        /// end, event log and event collection starts, per-log last positions, event collection and
        /// event log ends, analysis start, event-based start, offset and end, analysis end, then
        /// session end.
        /// </summary>
        public void TraceTimings()
        {
            const string timingInfo = "DataSaver: Session: Server: '";
            const string timingInfoStart = "'; StartTime(UTC): '";
            DateTime recoveryDateTime = _session.SessionTime.Start;
            DateTime dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(timingInfo + ServerName + timingInfoStart + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string scTimingInfo = "DataSaver: Snapshot collecting time: Start: {0}";
            dateTime = SnapshotCollectingTime.Start.ToLocalTime();
            Tracer.TraceInfo(scTimingInfo + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string seTimingInfo = "DataSaver: Snapshot collecting time: End: {0}";
            dateTime = SnapshotCollectingTime.End.ToLocalTime();
            Tracer.TraceInfo(seTimingInfo + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string eventLogCollecttionTimingInfo =
                "DataSaver: Event log collecting time: Start: {0}";
            recoveryDateTime = EventLogsCollectingTime.Start;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(eventLogCollecttionTimingInfo + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string eventTimingInfo = "DataSaver: Event collection time: Start: {0}";
            recoveryDateTime = EventCollectionTime.Start;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(eventTimingInfo + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            TraceLastEventsTimeWritten();
            const string eventETimingInfo = "DataSaver: Event collection time: End: {0}";
            recoveryDateTime = EventCollectionTime.End;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(eventETimingInfo + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string eventLogCollecttionTimingInfoE =
                "DataSaver: Event log collecting time: End: {0}";
            recoveryDateTime = EventLogsCollectingTime.End;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(eventLogCollecttionTimingInfoE + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string analysisTiming = "DataSaver: Analysis time: Start: {0}";
            recoveryDateTime = DataAnalysisTime.Start;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(analysisTiming + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string analysisEbTiming = "DataSaver: EB Analysis time: Start: {0}";
            recoveryDateTime = AnalyzeEventbasedTime.Start;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(analysisEbTiming + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string analysisEbOffset = "DataSaver: EB Analysis Offset time: End: {0}";
            dateTime = AnalizedEventbasedOffset.ToLocalTime();
            Tracer.TraceInfo(analysisEbOffset + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string analysisEbTimingE = "DataSaver: EB Analysis time: End: {0}";
            dateTime = AnalyzeEventbasedTime.End.ToLocalTime();
            Tracer.TraceInfo(analysisEbTimingE + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string analysisTimingE = "DataSaver: Analysis time: End: {0}";
            dateTime = DataAnalysisTime.End.ToLocalTime();
            Tracer.TraceInfo(analysisTimingE + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
            const string timingInfoE = "DataSaver: Session: Server: '";
            const string timingInfoEnd = "'; EndTime(UTC): '";
            recoveryDateTime = _session.SessionTime.End;
            dateTime = recoveryDateTime.ToLocalTime();
            Tracer.TraceInfo(timingInfoE + ServerName + timingInfoEnd + dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Only flags the in-memory session; the flag reaches disk with the next SaveSession or
        /// Dispose.
        /// </summary>
        public void CloseSession()
        {
            _session.IsClosed = true;
        }


        /// <summary>
        /// Saves with the end time stamped. A failure is traced and swallowed, so Dispose does not
        /// throw from the save, and because _isDisposed stays false a second Dispose repeats the
        /// attempt.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                SaveSession(true);
                _isDisposed = true;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("DataSaver: Error occurred saving session: {0}", ex);
            }
        }

        /// <summary>
        /// Called from TraceTimings between the event collection start and end lines. It writes one
        /// line per stored position with its log name and its time written, in local time.
        /// </summary>
        private void TraceLastEventsTimeWritten()
        {
            foreach (LastEventInfo info in _session.LastEventLogPositions)
            {
                string traceInfo = "DataSaver: LastEventInfo: LogName: ";
                string traceTime = ", time: ";
                DateTime dateTime =
                    info.Position.TimeWritten.ToLocalTime();
                Tracer.TraceInfo(traceInfo + info.LogName + traceTime + dateTime.ToString(
                    CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern,
                    CultureInfo.InvariantCulture));
            }
        }
    }
}
