/*
 * Writes LogEventInfo records to the Windows event log through an IEventLogWrapper, putting the
 * fixed strings given at construction in front of each record's parameters. Error and Warn records
 * are skipped, and write failures are traced, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Ellavan.UAVR.Common.EventLog;

namespace ELMLib
{
	/// <summary>
	/// Represents a wrapper over the EventLog component.
	/// </summary>
	public class EventLogWriter : IEventLogWriter
	{
		private readonly IEventLogWrapper logWrapper;
		private readonly ICollection<string> extendedParams;

		public EventLogWriter(IEventLogWrapper wrapper, params string[] extendedStrings)
		{
			this.logWrapper = wrapper;
			// Copied, so later changes to the caller's array do not change the prefix.
			this.extendedParams = new List<string>(extendedStrings);
		}

		public void AppendRecord(LogEventInfo record)
		{
			// Returns before AppendExtendedParams, so skipped records stay unchanged.
			if (record.Level == LogEventLevel.Error || record.Level == LogEventLevel.Warn)
				return;

			// Changes the record's own Parameters, so appending the same record twice inserts the
			// prefix twice.
			AppendExtendedParams(record);

			try
			{
				this.logWrapper.WriteEvent(record.Id, (int)record.Category, GetType(record.Level), record.Parameters.ToArray());
			}
			catch (Exception ex)
			{
				var eventLogRecord = string.Format(CultureInfo.InvariantCulture, "EventLogData: {0}.", GetEventToString(record));
				Tracer.TraceError(0u, string.Format("Failed to write event to EventLog - eventLogRecord: {{{0}}}, writeException: {1}", eventLogRecord, ex.Message));
			}
		}

		private void AppendExtendedParams(LogEventInfo record)
		{
			string param;
			if (this.extendedParams.Count > 0)
			{
				// Inserting at increasing indexes keeps the prefix order: prefix [A, B] and
				// parameters [x] give [A, B, x].
				int i = 0;
				foreach (string e in this.extendedParams)
				{
					param = e;
					record.Parameters.Insert(i, param);
					++i;
				}
			}
		}

		private static string GetEventToString(LogEventInfo record)
		{
			if (record == null)
			{
				throw new ArgumentNullException("record");
			}

			// Example output: Id:2010, Category:Common, Level:Info, A-B-x.
			return
				string.Format(
					CultureInfo.InvariantCulture,
					"Id:{0}, Category:{1}, Level:{2}, {3}",
					record.Id,
					record.Category,
					record.Level,
					string.Join("-", record.Parameters.ToArray()));
		}

		private static System.Diagnostics.EventLogEntryType GetType(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Trace:
				case LogEventLevel.Debug:
				case LogEventLevel.Info:
					return System.Diagnostics.EventLogEntryType.Information;
				case LogEventLevel.Warn:
					return System.Diagnostics.EventLogEntryType.Warning;
				case LogEventLevel.Error:
				case LogEventLevel.Fatal:
					return System.Diagnostics.EventLogEntryType.Error;
			}
			// Any other level falls back to Information.
			return System.Diagnostics.EventLogEntryType.Information;
		}
	}
}
