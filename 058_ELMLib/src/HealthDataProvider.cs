using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.UAVR.Common.EventLog;
using PrivaLio;

namespace ELMLib
{
	/// <summary>
	/// Writes the task's health records to the event log and counts them per level: for this run, and
	/// for the day in DailyLogEventsSummary.txt under the health storage folder until the daily report
	/// clears it. Records whose target is in the omit list are dropped.
	/// </summary>
	public class HealthDataProvider : IHealthDataProvider
	{
		private const string DailySummaryFileName = "DailyLogEventsSummary.txt";

		private readonly IEventLogWrapper logWrapper;
		private readonly string storagePath;
		private readonly List<string> extendedParams;
		private readonly IDictionary<LogEventLevel, uint> logEventsSummary = new Dictionary<LogEventLevel, uint>();
		private List<string> omitList = new List<string>();

		public HealthDataProvider(IEventLogWrapper wrapper, string storagePath, params string[] extendedStrings)
		{
			this.logWrapper = wrapper;
			this.storagePath = storagePath;
			this.extendedParams = new List<string>(extendedStrings);
		}

		/// <summary>
		/// The omit list is a serialized list of target names; a missing or unreadable file omits nothing.
		/// </summary>
		public void LoadOmitList(string path)
		{
			try
			{
				if (File.Exists(path))
					this.omitList = XmlUtility.XmlStr2Obj<List<string>>(XmlUtility.ReadFromFile(path)) ?? new List<string>();
			}
			catch (Exception ex)
			{
				Tracer.TraceWarning(0u, string.Format("Cannot read omit list {0}: {1}", path, ex.Message));
			}
		}

		public void AppendRecord(LogEventInfo record)
		{
			if (record.Parameters.Count > 0 && this.omitList.Contains(record.Parameters[0], StringComparer.OrdinalIgnoreCase))
				return;

			Count(this.logEventsSummary, record.Level);
			IDictionary<LogEventLevel, uint> daily = this.GetDailyLogEventsSummary();
			Count(daily, record.Level);
			this.SaveDailySummary(daily);

			for (int i = 0; i < this.extendedParams.Count; i++)
				record.Parameters.Insert(i, this.extendedParams[i]);

			try
			{
				this.logWrapper.WriteEvent(record.Id, (int)record.Category, GetType(record.Level), record.Parameters.ToArray());
			}
			catch (Exception ex)
			{
				Tracer.TraceError(0u, string.Format(CultureInfo.InvariantCulture, "Failed to write event to EventLog - Id:{0}, Level:{1}, {2}: {3}",
					record.Id, record.Level, string.Join("-", record.Parameters.ToArray()), ex.Message));
			}
		}

		public void SetWarning()
		{
			Count(this.logEventsSummary, LogEventLevel.Warn);
		}

		public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
		{
			return this.logEventsSummary;
		}

		public IDictionary<LogEventLevel, uint> GetDailyLogEventsSummary()
		{
			var summary = new Dictionary<LogEventLevel, uint>();
			string path = Path.Combine(this.storagePath, DailySummaryFileName);
			if (!File.Exists(path))
				return summary;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] pair = line.Split('=');
				LogEventLevel level;
				uint count;
				if (pair.Length == 2 && Enum.TryParse(pair[0], out level) && uint.TryParse(pair[1], out count))
					summary[level] = count;
			}
			return summary;
		}

		public void ClearDailyLogEventsSummary()
		{
			string path = Path.Combine(this.storagePath, DailySummaryFileName);
			if (File.Exists(path))
				File.Delete(path);
		}

		private void SaveDailySummary(IDictionary<LogEventLevel, uint> summary)
		{
			try
			{
				Directory.CreateDirectory(this.storagePath);
				File.WriteAllLines(Path.Combine(this.storagePath, DailySummaryFileName),
					summary.Select(pair => pair.Key + "=" + pair.Value.ToString(CultureInfo.InvariantCulture)).ToArray());
			}
			catch (Exception ex)
			{
				Tracer.TraceWarning(0u, string.Format("Cannot save daily summary to {0}: {1}", this.storagePath, ex.Message));
			}
		}

		private static void Count(IDictionary<LogEventLevel, uint> summary, LogEventLevel level)
		{
			uint count;
			summary.TryGetValue(level, out count);
			summary[level] = count + 1;
		}

		private static EventLogEntryType GetType(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Warn:
					return EventLogEntryType.Warning;
				case LogEventLevel.Error:
				case LogEventLevel.Fatal:
					return EventLogEntryType.Error;
			}
			return EventLogEntryType.Information;
		}
	}
}
