/*
 * Forwards log events to an event log writer and keeps a per-level count of every event handed to
 * it. AppendRecord first bumps the count for the record's level. It then puts the configured extra
 * strings, or empty placeholders, at the front of the record's parameters according to its
 * MessageIndex, maps the level to an EventLogEntryType and writes the event. A failed write is
 * only traced. GetLogEventsSummary exposes the counts so callers can judge the whole run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.Vma.Common.Logging
{
    public class EventLogWriter : IHealthDataProvider
    {
        private readonly IEventLogWriter eventLogWriter;
        /// <summary>
        /// Holds a key only for levels seen at least once; LoggingHelper looks at whether a key is
        /// present, not at the counts.
        /// </summary>
        private readonly IDictionary<LogEventLevel, uint> logEventsSummary = new Dictionary<LogEventLevel, uint>();
        private readonly IList<string> extraStrings;

        public EventLogWriter(IEventLogWriter writer, params string[] extendedStrings)
        {
            eventLogWriter = writer;
            // Null and empty strings are dropped, so a null plan with a set item leaves the item
            // at index 0.
            extraStrings =
                new List<string>(extendedStrings.Where(str => !string.IsNullOrEmpty(str)));
        }

        public virtual void AppendRecord(LogEventInfo record)
        {
            if (!logEventsSummary.ContainsKey(record.Level))
            {
                logEventsSummary.Add(record.Level, 0);
            }
            // The count is taken before the write, so an event whose write fails is still counted.
            logEventsSummary[record.Level]++;

            // Changes the record's own Parameters list, so appending the same record twice inserts
            // the strings again.
            InsertExtraStrings(record);

            try
            {
                eventLogWriter.WriteEvent(record.Id, (int)record.Category, ConvertToEventLogType(record.Level),
                    record.Parameters.ToArray());
            }
            catch (Exception ex)
            {
                // not critical exception
                string logMessage =
                    String.Format(CultureInfo.InvariantCulture, Properties.Resources.AppendEventToEventLogException,
                        GetEventAsString(record));
                // The exception is not rethrown, so a write failure never stops the caller.
                Trace.TraceError(Properties.Resources.CollectionTask_CannotWriteEventToLog, logMessage, ex.Message);
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so later appends show up in it.
        /// </summary>
        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            return logEventsSummary;
        }

        private void InsertExtraStrings(LogEventInfo info)
        {
            // Parameters.Count grows with each insert, so the bound shrinks as the loop runs.
            // MessageIndex 3 with parameters [target, error] and extras [plan, item] inserts only
            // the plan, giving [plan, target, error]. MessageIndex 0 inserts every extra.
            for (var i = 0;
                i < extraStrings.Count() && (info.MessageIndex == 0 || i < info.MessageIndex - info.Parameters.Count);
                i++)
            {
                info.Parameters.Insert(i, extraStrings[i]);
            }
            // Pads the front with empty strings when the extras ran short: MessageIndex 3,
            // parameters [target, error] and no extras give ["", target, error].
            for (var i = 0;
                info.MessageIndex != 0 && i < info.MessageIndex - info.Parameters.Count;
                i++)
            {
                info.Parameters.Insert(i, string.Empty);
            }
        }

        private static string GetEventAsString(LogEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(Properties.Resources.EventAsStringException);
            }
            return
                String.Format(CultureInfo.InvariantCulture, Properties.Resources.EventAsStringNotNull, info.Id,
                    info.Category, info.Level, string.Join(", ", info.Parameters.ToArray()));
        }

        private static EventLogEntryType ConvertToEventLogType(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Trace:
                case LogEventLevel.Debug:
                case LogEventLevel.Info:
                    return EventLogEntryType.Information;

                case LogEventLevel.Warn:
                    return EventLogEntryType.Warning;

                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    return EventLogEntryType.Error;

                // Any level not listed above is written as Information.
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
