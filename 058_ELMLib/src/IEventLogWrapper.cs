using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.UAVR.Common.EventLog;

namespace ELMLib
{
	public interface IEventLogWrapper
	{
		void WriteEvent(long id, int category, EventLogEntryType type, string[] parameters);
	}

	public interface IEventLogWriter
	{
		void AppendRecord(LogEventInfo record);
	}

	/// <summary>
	/// An event log writer that also counts the records of a task per level.
	/// </summary>
	public interface IHealthDataProvider : IEventLogWriter
	{
		void LoadOmitList(string path);

		IDictionary<LogEventLevel, uint> GetLogEventsSummary();

		IDictionary<LogEventLevel, uint> GetDailyLogEventsSummary();

		void ClearDailyLogEventsSummary();

		/// <summary>
		/// Counts a warning for this run without writing an event.
		/// </summary>
		void SetWarning();
	}
}
