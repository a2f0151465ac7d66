/*
 * Root statistics object that CountersSender.Send passes on: product, plan and scope strings plus
 * nested Counters and SystemInformation. Each property carries a StatisticsValue name in
 * UsageActivityFrame; both nested objects start as empty instances rather than null.
 */
#region

using Ellavan.Common.CollectorStatistics;

#endregion

namespace Ellavan.SQLA.Helper.CS.Counters {
	[StatisticsRoot("DataCollectorCounters", "UsageActivityFrame")]
	public class CounterStats {
		#region Public methods

		[StatisticsValue("ProductId", "UsageActivityFrame")]
		public string ProductId { get; set; }

		[StatisticsValue("MonitoringPlan", "UsageActivityFrame")]
		public string MonitoringPlan { get; set; }

		[StatisticsValue("ScopeItem", "UsageActivityFrame")]
		public string ScopeItem { get; set; }

		[StatisticsValue("Counters", "UsageActivityFrame")]
		public Counters Counters { get; set; } = new Counters();

		[StatisticsValue("SystemInformation", "UsageActivityFrame")]
		public SystemInformation SystemInformation { get; set; } = new SystemInformation();

		#endregion
	}
}
