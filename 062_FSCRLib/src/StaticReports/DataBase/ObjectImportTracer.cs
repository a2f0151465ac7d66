/*
 * Writes progress traces of committed database rows, with totals per table counter and rates since
 * the last trace. Bulk-insert notifications trace only after the interval has passed, while
 * end-of-import notifications always trace.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.StaticReports.DataBase
{
	public class ObjectImportTracer : IObjectImportListener2
	{
		public ObjectImportTracer(TimeSpan traceInterval)
		{
			interval = traceInterval;
		}

		#region IObjectImportListener Members

		public void OnSave(object sender, IDictionary<string, long> counters)
		{
			OnSave(counters, false);
		}

		public void OnSave(IDictionary<string, long> counters)
		{
			OnSave(counters, true);
		}

		/// <summary>
		/// previous always takes the newest counters, but last is updated only when a trace is
		/// written, so each rate covers the span since the previous trace. Because lastStamp starts
		/// at MinValue, the first call always traces.
		/// </summary>
		void OnSave(IDictionary<string, long> counters, bool flush)
		{
			Copy(previous, counters);
			DateTime now = DateTime.UtcNow;
			TimeSpan deltaSeconds = now - lastStamp;
			if (deltaSeconds > interval || flush)
			{
				lastStamp = now;
				Tracer.TraceInfo(FormatString(deltaSeconds.TotalSeconds));
				Copy(last, counters);
			}
		}

		static void Copy(IDictionary<string, long> dest, IDictionary<string, long> src)
		{
			foreach (var kv in src)
				dest[kv.Key] = kv.Value;
		}

		/// <summary>
		/// Measures the elapsed time from the last trace to the given moment.
		/// </summary>
		public string FormatString(System.DateTime now)
		{
			TimeSpan ts = now - lastStamp;
			return FormatString(ts.TotalSeconds);
		}

		/// <summary>
		/// Rate = (current − value at last trace) / seconds; for example, 5,000 now, 3,000 before
		/// and 10 seconds give 200 rows/sec. A key not yet in last is rated on its full count.
		/// </summary>
		private string FormatString(double seconds)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder("Committed recent rows = ");
			foreach (string key in previous.Keys)
			{
				long lastCounter = previous[key];
				if (last.ContainsKey(key))
					lastCounter = previous[key] - last[key];

				sb.AppendFormat("{0}={1} ({2} rows/sec), ",
					 key,
					previous[key].ToString("#,##0"),
					(lastCounter / seconds).ToString("#,##0"));
			}
			return sb.ToString();
		}

		#endregion

		readonly TimeSpan interval;
		DateTime lastStamp = DateTime.MinValue;
		Dictionary<string, long> last = new Dictionary<string, long>();
		Dictionary<string, long> previous = new Dictionary<string, long>();
	}
}
