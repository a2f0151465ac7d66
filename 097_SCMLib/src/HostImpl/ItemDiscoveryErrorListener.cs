using System;
using Ellavan.WSA;
using SCMLib.NMC.PlanState.Version0;
using SCMLib.ConfServer.DataCollection;
using System.Collections.Generic;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using Ellavan.WSA.Common;
using System.Linq;
using System.Collections.Concurrent;

namespace SCMLib.HostImpl
{
	/// <summary>
	/// Captures errors on item level and sets item ID status to corresponding plan state item
	/// </summary>
	class ItemDiscoveryErrorListener : IErrorListener
	{
		readonly IHostPlanState planState;
		readonly Func<string, string, bool> modifiedProc;
		readonly string mpDir;
		/// <summary>
		/// Ordinal set of item IDs that have been reported at least once; it is locked because Add
		/// and ContainsItemStatus may run on different threads.
		/// </summary>
		readonly HashSet<string> itemStatuses = new HashSet<string>(StringComparer.Ordinal);

		public ItemDiscoveryErrorListener(string mpDir, Func<string, string, bool> modifiedProc, IHostPlanState planState)
		{
			this.mpDir = mpDir;
			this.modifiedProc = modifiedProc;
			this.planState = planState;
		}

		/// <summary>
		/// Check if specified id is already added
		/// </summary>
		public bool ContainsItemStatus(string e)
		{
			lock (itemStatuses)
			{
				return itemStatuses.Contains(e);
			}
		}

		#region IErrorListener Members

		public void Add(Error a)
		{
			var error = a as HealthLogError;
			// Only HealthLogError entries that carry an item ID affect item status; all other
			// entries are ignored.
			if (error == null || error.ItemId == null)
				return;

			//In order to reflect overall MP status WSA should count service object "global statuses" per plan state as well. 
			//That's why we don't use MarkItemStatus here
			var oldStatus = planState.GetItemComponentStatus(error.ItemId, StatusComponent.ItemDiscovery);    
			var status = SummaryStatusUpdater.GetNewStatus(oldStatus, error.Severity);
			// The modification callback runs only when the plan state reports that the status
			// actually changed, but the item ID is recorded either way.
			if (planState.SetItemComponentStatus(error.ItemId, StatusComponent.ItemDiscovery, status))
			{
				modifiedProc(mpDir, planState.MonitoringPlanId);
			}
			lock (itemStatuses)
			{
				itemStatuses.Add(error.ItemId);
			}
		}

		#endregion
	}
}
