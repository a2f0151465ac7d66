/*
 * Scope error listener that writes component status changes into a plan's state through
 * PlanInfoKeeper, naming the plan by its ID and its audit archive folder.
 */
using SCMLib.ConfServer.DataCollection;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.HostImpl
{
	/// <summary>
	/// Modifies MP state scope statuses based on log entries
	/// </summary>
	class MpScopeErrorListener : ScopeErrorListener
	{
		private readonly string auditArchiveDir;
		private readonly PlanInfoKeeper planInfoKeeper;
		private readonly string monitoringPlanId;

		public MpScopeErrorListener(string auditArchiveDir, PlanInfoKeeper planInfoKeeper, string monitoringPlanId, StatusComponent component)
			: base(component, true)
		{
			this.planInfoKeeper = planInfoKeeper;
			this.monitoringPlanId = monitoringPlanId;
			this.auditArchiveDir = auditArchiveDir;
		}

		/// <summary>
		/// Passes the component held by the base class rather than the component parameter, and
		/// does not use keepGlobal.
		/// </summary>
		protected override void UpdateComponentStatus(StatusComponent component, DataCollectionStatus newStatus, bool keepGlobal)
		{
			this.planInfoKeeper.UpdateComponentStatus(this.auditArchiveDir, this.monitoringPlanId, this.component, newStatus);
		}
	}
}
