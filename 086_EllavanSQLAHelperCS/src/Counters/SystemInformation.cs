/*
 * Version and edition strings nested in CounterStats, each published under a UsageActivityFrame
 * statistics name.
 */
using Ellavan.Common.CollectorStatistics;

namespace Ellavan.SQLA.Helper.CS.Counters {
	public class SystemInformation {
		#region Public methods

		[StatisticsValue("Version", "UsageActivityFrame")]
		public string Version { get; set; }

		[StatisticsValue("Edition", "UsageActivityFrame")]
		public string Edition { get; set; }

		#endregion
	}
}
