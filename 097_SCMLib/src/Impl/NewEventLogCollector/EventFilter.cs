/*
 * Describes one event log to read, its time window and the event IDs to keep, and decides for each
 * record whether it passes. The log name is the file name without extension for file paths and the
 * path itself otherwise, and a copy that is safe for file names is kept alongside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;

namespace SCMLib.Impl.NewEventLogCollector
{
    public class EventFilter
    {
        private readonly string _eventLogPath;
        private readonly PathType _eventLogPathType;
        private readonly string _eventLogName;
        private readonly string _eventLogFileName;
        private readonly HashSet<int> _events;
        /// <summary>
        /// The defaults span all time, so a filter whose borders are never set passes any date.
        /// </summary>
        private DateTime _fromTimeBorder = DateTime.MinValue;
        private DateTime _toTimeBorder = DateTime.MaxValue;

        public EventFilter(string path, PathType pathType, params int[] events)
        {
            _eventLogPath = path;
            _eventLogPathType = pathType;
            _eventLogName = EventLogPathType == PathType.FilePath ? Path.GetFileNameWithoutExtension(EventLogPath) : EventLogPath;
            _eventLogFileName = ReplaceInvalidFileNameChars(EventLogName);
            _events = new HashSet<int>(events);
        }

        public string EventLogPath => _eventLogPath;

        public PathType EventLogPathType => _eventLogPathType;

        public string EventLogName => _eventLogName;

        public string EventLogFileName => _eventLogFileName;

        public HashSet<int> Events => _events;

        public DateTime FromTimeBorder
        {
            get { return _fromTimeBorder; }
            set { _fromTimeBorder = value; }
        }

        public DateTime ToTimeBorder
        {
            get { return _toTimeBorder; }
            set { _toTimeBorder = value; }
        }

        public FilterOutReason FilterOut(EventRecord eventRecord)
        {
            // TimeCreated must have a value; it is converted to UTC before being compared with the
            // borders.
            return FilterOut(eventRecord.TimeCreated.Value.ToUniversalTime(), eventRecord.Id);
        }

        /// <summary>
        /// Checks run in order: after ToTimeBorder, then at or before FromTimeBorder, then event
        /// ID, and an empty Events set accepts any ID. Example: with a window of 10:00 to 11:00, an
        /// event at 10:00 is rejected as FromTimeBorder and an event at 11:00 passes.
        /// </summary>
        public FilterOutReason FilterOut(DateTime eventTimeCreatedUtc, int eventId)
        {
            if (eventTimeCreatedUtc > ToTimeBorder) return FilterOutReason.ToTimeBorder;
            if (eventTimeCreatedUtc <= FromTimeBorder) return FilterOutReason.FromTimeBorder;
            if (Events.Count > 0 && !Events.Contains(eventId)) return FilterOutReason.WrongEventId;
            return FilterOutReason.NotFiltred;
        }

        public static string ReplaceInvalidFileNameChars(string str)
        {
            int index;
            // Each pass replaces every occurrence of the first invalid character with an
            // underscore and repeats until none is left; on Windows,
            // "Microsoft-Windows-TaskScheduler/Operational" becomes
            // "Microsoft-Windows-TaskScheduler_Operational".
            while ((index = str.IndexOfAny(Path.GetInvalidFileNameChars())) != -1)
                str = str.Replace(str[index], '_');

            return str;
        }
    }
}
