/*
 * Integer counts of databases, logins and groups plus total database size, nested inside
 * CounterStats under UsageActivityFrame. DatabaseTotalSize is published under the name
 * DatabaseTotalSize_mb, so it is set in megabytes.
 */
#region

using Ellavan.Common.CollectorStatistics;

#endregion

namespace Ellavan.SQLA.Helper.CS.Counters {
	/// <summary>
	/// Class containing collected data related statistic counters.
	/// </summary>
	public class Counters {
		#region Public methods

		[StatisticsValue("DatabaseCount", "UsageActivityFrame")]
		public int DatabaseCount { get; set; }

		[StatisticsValue("DatabaseTotalSize_mb", "UsageActivityFrame")]
		public int DatabaseTotalSize { get; set; }

		[StatisticsValue("LoginsCount", "UsageActivityFrame")]
		public int LoginsCount { get; set; }

		[StatisticsValue("GroupsCount", "UsageActivityFrame")]
		public int GroupsCount { get; set; }

		#endregion
	}
}
