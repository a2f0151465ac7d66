/*
 * Turns LogEventInfo records into event log entries through an IEventLogWriter. Each record first
 * gets the configured extended strings prepended to its parameters. The joined parameters then act
 * as a key into a cache built with the duplicate-skip timeout, so a record whose key is already
 * cached is dropped instead of written. Log levels are mapped to entry types, and a failed write
 * is reported through Trace rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using Ellavan.Spa.Common;
using Ellavan.UAVR.Common.EventLog;

namespace Ellavan.UAVR.ServerLib.EventLog
{
	public class EventLogWriter : ILogWriter
	{
		private readonly IEventLogWriter _writer;
		private readonly ICollection<string> _extendedStrings;
		private readonly IDictionaryCache<string, string> _messageTimeouts;

		public EventLogWriter(IEventLogWriter writer, TimeSpan skipDuplicationEventTimeout, params string[] extendedStrings)
		{
			_writer = writer;
			_extendedStrings = new List<string>(extendedStrings);
			_messageTimeouts = CreateMessageTimeoutsHelper(skipDuplicationEventTimeout);
		}

		public void AppendRecord(LogEventInfo record)
		{
			AddExtendedInformation(record);

			// Key example: extended strings [host, svc] with parameters [msg] give host;svc;msg. A
			// cached key skips a record of any level, but only Warn and Error records add keys.
			var key = String.Join(";", record.Parameters.ToArray());
			if (_messageTimeouts.ContainsKey(key))
			{
				return;
			}

			if (!String.IsNullOrEmpty(key) && (record.Level == LogEventLevel.Warn || record.Level == LogEventLevel.Error))
			{
				_messageTimeouts.AddOrUpdate(key, String.Empty);
			}

			try
			{
				_writer.WriteEvent(record.Id, (int)record.Category, ConvertLogLevelToEntryType(record.Level), record.Parameters.ToArray());
			}
			catch (Exception ex)
			{
				var msg = String.Format(CultureInfo.InvariantCulture, Messages.FormatLogError, ToString(record));
				Trace.TraceError(Messages.WriteToEventLogError, msg, ex.Message);
			}
		}

		private void AddExtendedInformation(LogEventInfo record)
		{
			if (_extendedStrings.Count > 0)
			{
				int index = 0;
				foreach (var item in _extendedStrings)
				{
					// Inserting at a rising index keeps the extended strings in their given order
					// ahead of the original parameters; the record itself is modified, so
					// appending the same record again would prepend them again.
					record.Parameters.Insert(index, item);
					index++;
				}
			}
		}

		private static string ToString(LogEventInfo record)
		{
			if (record == null)
			{
				throw new ArgumentNullException(nameof(record));
			}

			return String.Format(CultureInfo.InvariantCulture, "Id: {0}. Category: {1}. Level: {2}. Message: {3}", record.Id, record.Category, record.Level, String.Join(";", record.Parameters.ToArray()));
		}

		private static EventLogEntryType ConvertLogLevelToEntryType(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Trace:
				case LogEventLevel.Info:
				case LogEventLevel.Debug:
					return EventLogEntryType.Information;
				case LogEventLevel.Warn:
					return EventLogEntryType.Warning;
				case LogEventLevel.Error:
				case LogEventLevel.Fatal:
					return EventLogEntryType.Error;
				default:
					return EventLogEntryType.Information;
			}
		}

		private static DictionaryCache<string, string, MultithreadedModel<MonitorResourceLock>> CreateMessageTimeoutsHelper(TimeSpan timeout)
		{
			return new DictionaryCache<string, string, MultithreadedModel<MonitorResourceLock>>(new TimeoutHelperFactory<MultithreadedModel<MonitorResourceLock>>(timeout), true, new DefaultExpirationPolicyFactory(true), null);
		}
	}
}
