using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Ellavan.UAVR.Common.EventLog;
using PrivaLio;

namespace ELMLib
{
	/// <summary>
	/// Writes health records of every level to the event log without counting them, for a run that has
	/// no health storage yet. Records whose target is in the omit list are dropped.
	/// </summary>
	public class HealthLogWriter : IEventLogWriter
	{
		private readonly IEventLogWrapper logWrapper;
		private readonly List<string> extendedParams;
		private List<string> omitList = new List<string>();

		public HealthLogWriter(IEventLogWrapper wrapper, params string[] extendedStrings)
		{
			this.logWrapper = wrapper;
			this.extendedParams = new List<string>(extendedStrings);
		}

		public void LoadOmitList(string path)
		{
			try
			{
				if (System.IO.File.Exists(path))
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

			for (int i = 0; i < this.extendedParams.Count; i++)
				record.Parameters.Insert(i, this.extendedParams[i]);

			try
			{
				EventLogEntryType type = record.Level == LogEventLevel.Warn ? EventLogEntryType.Warning
					: record.Level == LogEventLevel.Error || record.Level == LogEventLevel.Fatal ? EventLogEntryType.Error
					: EventLogEntryType.Information;
				this.logWrapper.WriteEvent(record.Id, (int)record.Category, type, record.Parameters.ToArray());
			}
			catch (Exception ex)
			{
				Tracer.TraceError(0u, string.Format(CultureInfo.InvariantCulture, "Failed to write event to EventLog - Id:{0}, Level:{1}: {2}",
					record.Id, record.Level, ex.Message));
			}
		}
	}
}
