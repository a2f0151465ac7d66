using System.Collections.Generic;
using System.Linq;
using Ellavan.UAVR.Common.EventLog;

namespace ELMLib
{
	/// <summary>
	/// The health provider of the interactive tools (event viewer, database import): records are traced,
	/// not written to the event log, and counted for this run only.
	/// </summary>
	public class TestHealthDataProvider : IHealthDataProvider
	{
		private readonly IDictionary<LogEventLevel, uint> summary = new Dictionary<LogEventLevel, uint>();

		public void LoadOmitList(string path)
		{
		}

		public void AppendRecord(LogEventInfo record)
		{
			uint count;
			this.summary.TryGetValue(record.Level, out count);
			this.summary[record.Level] = count + 1;
			Tracer.TraceInfo(0u, string.Format("Health event {0} ({1}): {2}", record.Id, record.Level, string.Join("-", record.Parameters.ToArray())));
		}

		public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
		{
			return this.summary;
		}

		public IDictionary<LogEventLevel, uint> GetDailyLogEventsSummary()
		{
			return this.summary;
		}

		public void ClearDailyLogEventsSummary()
		{
		}

		public void SetWarning()
		{
			uint count;
			this.summary.TryGetValue(LogEventLevel.Warn, out count);
			this.summary[LogEventLevel.Warn] = count + 1;
		}
	}
}
