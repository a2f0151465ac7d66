using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Vma.Common.Logging;

// The SPA host's event log writers (001): health events go to the product's event log through an
// IEventLogWriter; the host and state-in-time decorators fill their special insertion strings.
// Written from their callers.

namespace Ellavan.Spa.Common.Core.Logging
{
    public static partial class LogUtils
    {
        public static void LogOperationCanceled(this ILog log)
        {
            log.Info("Operation has been canceled");
        }

        public static void LogOperationCanceled(ILog log, string operation)
        {
            log.InfoFormat(CultureInfo.InvariantCulture, "{0} has been canceled", operation);
        }

        /// <summary>
        /// Logs the failure with the message, as ExceptionHelper does (005's tasks).
        /// </summary>
        public static void LogException(this ILog log, Exception ex, string errorMessage)
        {
            Ellavan.Spa.Common.ExceptionHelper.LogException(log, ex, errorMessage);
        }
    }

    /// <summary>
    /// Writes each record to the event log writer as an event of its id, category and level, the
    /// extended strings appended to its parameters.
    /// </summary>
    public class EventLogAdapter : IDataSetWriter<LogEventInfo>
    {
        private readonly IEventLogWriter writer;
        private readonly ILockPolicy lockPolicy;
        private string[] extendedStrings;

        public EventLogAdapter(IEventLogWriter writer, ILockPolicy lockPolicy) : this(writer, lockPolicy, new string[0])
        {
        }

        public EventLogAdapter(IEventLogWriter writer, ILockPolicy lockPolicy, string[] extendedStrings)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            this.writer = writer;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
            this.extendedStrings = extendedStrings ?? new string[0];
        }

        /// <summary>
        /// The strings added after each record's own (005 puts the item's and host's names here).
        /// </summary>
        public IEnumerable<string> ExtendedString
        {
            get { return extendedStrings; }
            set { extendedStrings = value == null ? new string[0] : value.ToArray(); }
        }

        public void AppendRecord(LogEventInfo record)
        {
            if (record == null) return;
            string[] parameters = record.Parameters.Concat(extendedStrings).ToArray();
            Utils.ExecuteWithLock(lockPolicy, () => writer.WriteEvent(record.Id, record.Category, GetEntryType(record.Level), parameters));
        }

        public void Flush()
        {
        }

        public void Dispose()
        {
        }

        public static EventLogEntryType GetEntryType(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                case LogEventLevel.Exception:
                case LogEventLevel.UnreachableService:
                    return EventLogEntryType.Error;
                case LogEventLevel.Warning:
                    return EventLogEntryType.Warning;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }

    /// <summary>
    /// Puts its insertion string first among the parameters of the events whose ids it is given.
    /// </summary>
    public class EventWriterSpecialInsertionStringDecorator : IDataSetWriter<LogEventInfo>
    {
        private readonly IDataSetWriter<LogEventInfo> writer;
        private readonly HashSet<int> specialIds;

        public EventWriterSpecialInsertionStringDecorator(IDataSetWriter<LogEventInfo> writer, int[] specialIds)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            this.writer = writer;
            this.specialIds = new HashSet<int>(specialIds ?? new int[0]);
        }

        /// <summary>
        /// The machine's name, unless a decorator names something else.
        /// </summary>
        protected virtual string GetInsertionString()
        {
            return Environment.MachineName;
        }

        public void AppendRecord(LogEventInfo record)
        {
            if (record != null && specialIds.Contains(record.Id))
            {
                var copy = new LogEventInfo(new[] { GetInsertionString() ?? string.Empty }.Concat(record.Parameters).ToArray())
                {
                    Id = record.Id,
                    Category = record.Category,
                    Level = record.Level
                };
                record = copy;
            }
            writer.AppendRecord(record);
        }

        public void Flush()
        {
            writer.Flush();
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// The container's name as the special insertion string of the host's events.
    /// </summary>
    public class EventWriterHostDecorator : EventWriterSpecialInsertionStringDecorator
    {
        public EventWriterHostDecorator(IDataSetWriter<LogEventInfo> writer, int[] specialIds) : base(writer, specialIds)
        {
        }

        public string ContainerName { get; set; }

        protected override string GetInsertionString()
        {
            return ContainerName;
        }
    }

    /// <summary>
    /// Makes writers into the product's audit system event log.
    /// </summary>
    public class EventLogWriterFactory : ICreationPolicy<IEventLogWriter>
    {
        private readonly IProductInfo productInfo;

        public EventLogWriterFactory(IProductInfo productInfo)
        {
            if (productInfo == null) throw new ArgumentNullException("productInfo");
            this.productInfo = productInfo;
        }

        public virtual IEventLogWriter Create()
        {
            return new EventLogWrapper(productInfo.AuditSystemEventLog.Source, productInfo.AuditSystemEventLog.LogName);
        }
    }

    /// <summary>
    /// Writers that write an error event (same id and strings) once per throttling interval; the
    /// reset event (a collection's start) lets each error through again.
    /// </summary>
    public class ThrottlingEventLogWriterFactory : EventLogWriterFactory
    {
        private readonly TimeSpan interval;
        private readonly int resetEventId;

        public ThrottlingEventLogWriterFactory(TimeSpan interval, int resetEventId, IProductInfo productInfo) : base(productInfo)
        {
            this.interval = interval;
            this.resetEventId = resetEventId;
        }

        public override IEventLogWriter Create()
        {
            return new ThrottlingEventLogWriter(base.Create(), interval, resetEventId);
        }

        private sealed class ThrottlingEventLogWriter : IEventLogWriter
        {
            private readonly IEventLogWriter writer;
            private readonly TimeSpan interval;
            private readonly int resetEventId;
            private readonly Dictionary<string, DateTime> written = new Dictionary<string, DateTime>();

            public ThrottlingEventLogWriter(IEventLogWriter writer, TimeSpan interval, int resetEventId)
            {
                this.writer = writer;
                this.interval = interval;
                this.resetEventId = resetEventId;
            }

            public void Dispose()
            {
                writer.Dispose();
            }

            public void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters)
            {
                lock (written)
                {
                    if (id == resetEventId)
                    {
                        written.Clear();
                    }
                    else if (type == EventLogEntryType.Error)
                    {
                        string key = id + "|" + string.Join("|", parameters ?? new string[0]);
                        DateTime last;
                        DateTime now = DateTime.UtcNow;
                        if (written.TryGetValue(key, out last) && now - last < interval)
                        {
                            return;
                        }
                        written[key] = now;
                    }
                }
                writer.WriteEvent(id, category, type, parameters);
            }
        }
    }
}

namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// Passes a record on unless one with the same id and level went through within the interval,
    /// so a repeating failure is written once per interval.
    /// </summary>
    public class EventWriterThrottlingByTimeDecorator : IDataSetWriter<LogEventInfo>
    {
        private readonly IDataSetWriter<LogEventInfo> writer;
        private readonly TimeSpan interval;
        private readonly Dictionary<KeyValuePair<int, LogEventLevel>, DateTime> lastWritten = new Dictionary<KeyValuePair<int, LogEventLevel>, DateTime>();
        private readonly object sync = new object();

        public EventWriterThrottlingByTimeDecorator(IDataSetWriter<LogEventInfo> writer, TimeSpan interval)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            this.writer = writer;
            this.interval = interval;
        }

        public void AppendRecord(LogEventInfo record)
        {
            if (record == null) return;
            var key = new KeyValuePair<int, LogEventLevel>(record.Id, record.Level);
            DateTime now = DateTime.UtcNow;
            lock (sync)
            {
                DateTime last;
                if (lastWritten.TryGetValue(key, out last) && now - last < interval)
                {
                    return;
                }
                lastWritten[key] = now;
            }
            writer.AppendRecord(record);
        }

        public void Flush()
        {
            writer.Flush();
        }

        public void Dispose()
        {
        }
    }
}
