/*
 * Keeps each plan's in-memory state in a concurrent dictionary keyed by the task's managed object
 * GUID, using ordinal comparison. CreatePlan must run before UpadatePlan, which throws for an
 * unknown plan. UpadatePlan attaches error listeners and, when collection is enabled under a valid
 * license, sets up the plan's servers from the task entries. Status changes go into the plan's
 * HostPlanState and are written to one state file under the audit upload path. Loading and saving
 * share one lock, and disposing the keeper disposes every plan it still holds.
 */
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;
namespace SCMLib.HostImpl
{
    using System.Collections.Concurrent;
    using System.Linq;
    using Ellavan.WSA.Common;
    using SCMLib.Agent.PlanConfig.Version3;
    using SCMLib.ConfServer.DataCollection;
    using SCMLib.NMC.PlanState;
    using SCMLib.NMC.PlanState.Version0;
    using SCMLib.Omits;
    using SCMLib.ServerSessions;
    using SCMLib.ServerSessions.Listeners;
    using SCMLib.TaskInfo.Version3;
    using System;

    using System.Collections.Generic;
    using System.Net;


    using System.IO;

    internal class PlanInfoKeeper : IDisposable
    {
        bool isDisposed;

        /// <summary>
        /// Public and mutable; in this class, entries are added only by CreatePlan and removed only
        /// by RemovePlan.
        /// </summary>
        public ConcurrentDictionary<string, PlanInfo> Plans = new ConcurrentDictionary<string, PlanInfo>(StringComparer.Ordinal);

        /// <summary>
        /// Guards only reads and writes of the state file; the dictionary needs no lock because it
        /// is already thread-safe.
        /// </summary>
        object updatePlanLock = new object();

        /// <summary>
        /// Returns false both for an unknown plan and for a known plan that has no task info yet,
        /// such as before UpadatePlan assigns one.
        /// </summary>
        public bool TryFindTaskInfo(string planId, out CTaskInfo taskInfo)
        {
            PlanInfo planInfo;
            if (Plans.TryGetValue(planId, out planInfo))
            {
                if (planInfo.TaskInfo != null)
                {
                    taskInfo = planInfo.TaskInfo;
                    return true;
                }
            }
            taskInfo = null;
            return false;
        }

        public void CreatePlan(CTaskInfo taskInfo, string auditUploadPath)
        {
            // When nothing is loaded (null), a fresh state is created for the task's GUID instead
            // of reusing saved data.
            HostPlanState hostPlanState = LoadPlanState(auditUploadPath);

            if (hostPlanState == null)
            {
                hostPlanState = new HostPlanState(taskInfo.ManagedObjectGuid);
            }
            else
            {
                // clear status info for fresh run
                foreach (var entry in taskInfo.EntryDisplayInfo.Values)
                {
                    // Saved per-item statuses are dropped for every entry of the new task, so
                    // results from a previous run are not reported again.
                    hostPlanState.RemoveItemComponentStatuses(entry.Id);
                }

                // Component statuses that survive the reload are reset to Completed rather than
                // removed.
                foreach (var statusComponent in hostPlanState.ComponentStatuses.StatusComponentList)
                {
                    statusComponent.Status = DataCollectionStatus.Completed;
                }
            }
            

            // TryAdd leaves an existing entry with the same GUID untouched, so a second CreatePlan
            // keeps the first PlanInfo and the newly loaded state is discarded.
            Plans.TryAdd(taskInfo.ManagedObjectGuid, new PlanInfo(taskInfo.ManagedObjectGuid, hostPlanState));
        }

        public PlanInfo UpadatePlan(string auditUploadPath, CTaskInfo taskInfo, bool validLicense, IOmitListProvider omitListProvider, IErrorListener errorListener)
        {
            
            PlanInfo planInfo;
            if (!Plans.TryGetValue(taskInfo.ManagedObjectGuid, out planInfo))
            {
                // The parameter name comes from nameof, so the exception reports it as "PlanId"
                // with the unknown GUID as the actual value.
                throw new ArgumentOutOfRangeException(nameof(planInfo.PlanId), taskInfo.ManagedObjectGuid, null);
            }

            planInfo.OmitListProvider = omitListProvider;
            planInfo.ErrorListener = errorListener;

            // Each listener is wrapped by the plan's filter; the summary updater saves through
            // TrySavePlanState, so its writes are keyed by plan id and failures are only logged.
            planInfo.FilteredErrorListener = planInfo.CreateFilteredErrorListener(errorListener);

            planInfo.SummaryErrorListener = new SummaryStatusUpdater(auditUploadPath, TrySavePlanState, planInfo);
            planInfo.FilteredSummaryErrorListener = planInfo.CreateFilteredErrorListener(planInfo.SummaryErrorListener);

            planInfo.TaskInfo = taskInfo;
            planInfo.ValidLicense = validLicense;

            // Discovery tracking and server setup happen only when the collector is on and the
            // license is valid; otherwise the plan keeps its listeners but no servers are
            // initialised here.
            if (planInfo.TaskInfo.CollectorEnabled & validLicense)
            {
                var discoveryErrorListener = new ItemDiscoveryErrorListener(auditUploadPath, TrySavePlanState, planInfo.PlanState);

                planInfo.DiscoveryErrorListener = discoveryErrorListener;

                // The first composite reaches the caller's listener, discovery and summary; the
                // second holds only discovery and summary. Both are wrapped in the plan's filter.
                var compositeErrorListener = planInfo.CreateFilteredErrorListener(ErrorOutputToListener.CreateCompositeErrorListener(planInfo.ErrorListener, discoveryErrorListener, planInfo.SummaryErrorListener));

                var compositeErrorListenerExceptItemDiscoveryErrorListener = planInfo.CreateFilteredErrorListener(ErrorOutputToListener.CreateCompositeErrorListener(discoveryErrorListener, planInfo.SummaryErrorListener));

                // New dictionaries are built from the task's entry maps, so server setup does not
                // share the task's own collections.
                planInfo.InitServersFromItems(new Dictionary<BaseEntry, NetworkCredential>(taskInfo.EntryList),
                    new Dictionary<BaseEntry, ItemDisplayInfo>(taskInfo.EntryDisplayInfo), compositeErrorListener, compositeErrorListenerExceptItemDiscoveryErrorListener);
            }

            return planInfo;
        }

        

		public bool RemovePlan(string planId)
		{
			if (Plans.TryRemove(planId, out var planInfo))
			{
				planInfo.Dispose();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reconciles saved item statuses with the instances reported alive, then saves. Unlike
		/// TrySavePlanState, a save failure here propagates to the caller.
		/// </summary>
		public void UpadatePlanState(PlanInfo planInfo, string auditUploadPath, IEnumerable<string> alivedInstance)
        {
            string item;
            ItemDiscoveryErrorListener discoveryErrorListener = planInfo.DiscoveryErrorListener;
            if (planInfo.TaskInfo.CollectorEnabled && planInfo.ValidLicense)
            {
                foreach (string instance in alivedInstance)
                {
                    item = instance;
                    if (discoveryErrorListener != null)
                    {
                        // Discovery is marked Completed only for items the discovery listener
                        // holds no status for, so a recorded discovery status is not overwritten.
                        if (!discoveryErrorListener.ContainsItemStatus(item))
                        {
                            planInfo.PlanState.SetItemComponentStatus(item, StatusComponent.ItemDiscovery, DataCollectionStatus.Completed);
                        }
                    }
                    // An item the plan reports as empty has its server component marked Completed
                    // straight away.
                    if (planInfo.ItemIsEmpty(item))
                    {
                        planInfo.PlanState.SetItemComponentStatus(item, StatusComponent.ItemServers, DataCollectionStatus.Completed);
                    }
                }
            }
            else
            {
                // With collection off or no valid license, component statuses are cleared instead.
                planInfo.PlanState.RemoveComponentStatuses();
            }

            // Items no longer alive are removed. For example, saved statuses for A, B and C with A
            // and C alive remove only B.
            foreach (string itemNotAlived in planInfo.PlanState.GetItemStatuses().Keys.Except(alivedInstance))
            {
                planInfo.PlanState.RemoveItemStatus(itemNotAlived);
            }

            SavePlanState(auditUploadPath, planInfo.PlanState);
        }

        /// <summary>
        /// Saves only when the status actually changed, and goes through TrySavePlanState, so a
        /// failed write is logged and the change stays in memory.
        /// </summary>
        public bool UpdateComponentStatus(string auditUploadPath, IPlanInfo planInfo, StatusComponent statusComponent, DataCollectionStatus status)
        {
            var changed = planInfo.PlanState.SetComponentStatus(statusComponent, status);
            if (changed)
                TrySavePlanState(auditUploadPath, planInfo.PlanId);

            return changed;
        }


		/// <summary>
		/// An unknown plan id leaves every plan untouched.
		/// </summary>
		public bool TryClearCredentials(string planId)
		{
			if (Plans.TryGetValue(planId, out var planInfo))
			{
				planInfo.ClearCredentials();
				return true;
			}

			return true;
		}

		internal bool UpdateComponentStatus(string auditUploadPath, string planId, StatusComponent componentType,
            DataCollectionStatus status)
        {
            // Only MpForced and AuditArchive may be set this way; any other component throws
            // before the plan is looked up.
            switch (componentType)
            {
                case StatusComponent.MpForced:
                case StatusComponent.AuditArchive:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown component status to update", componentType, null);
            }

            PlanInfo planInfo;
            if (!Plans.TryGetValue(planId, out planInfo))
            {
                throw new ArgumentOutOfRangeException("PlanId", planId, null);
            }

            var changed = planInfo.PlanState.SetComponentStatus(componentType, status);

            if (changed)
                TrySavePlanState(auditUploadPath, planId);

            return changed;
        }

        /// <summary>
        /// Used as the save callback of the listeners built in UpadatePlan. Returns false when the
        /// plan is no longer registered or the write throws, and logs the exception instead of
        /// rethrowing it.
        /// </summary>
        internal virtual bool TrySavePlanState(string auditUploadPath, string planId)
        {
            PlanInfo planInfo;
            if (Plans.TryGetValue(planId, out planInfo))
            {
                try
                {
                    SavePlanState(auditUploadPath, planInfo.PlanState);
                    return true;
                }
                catch (Exception ex)
                {
                    Tracer.TraceInfo(string.Format("PlanInfoKeeper: Cannot save plan state into {0}, Exception={1}", planId, ex));
                    return false;
                }
            }

            // the plan seems to be removed, so do nothing
            return false;
        }

        /// <summary>
        /// Keeps only plans with servers served by one of the given instances, each with a config
        /// limited to those instances. ToList materialises the result, so later dictionary changes
        /// do not affect it.
        /// </summary>
        internal IEnumerable<AgentPlanConfig> GetAgentPlanConfigsOnlyForThatAgent(IEnumerable<string> instances)
        {
            return
                Plans.Values.Where(pi => pi.HasServersServingByThatAgent(instances))
                    .Select(pi => pi.CreateAgentPlanConfig(instances))
                    .ToList();
        }

        private void SavePlanState(string auditUploadPath, IHostPlanState planState)
        {
            // The cast throws InvalidCastException if the state is not a HostPlanState.
            SavePlanState(auditUploadPath, (HostPlanState) planState);
        }

        private void SavePlanState(string auditUploadPath, HostPlanState hostPlanState)
        {
            lock (this.updatePlanLock)
            {
                // Creating the folder first lets the write to the fixed state file name succeed
                // even when the folder does not exist yet.
                Directory.CreateDirectory(auditUploadPath);
                HostPlanStateLoader.Instance.SaveToFile(hostPlanState, Funcs.Combine(auditUploadPath, Constants.HostPlanStateFileName));
            }
        }

        private HostPlanState LoadPlanState(string auditUploadPath)
        {
            lock (this.updatePlanLock)
            {
                var path = Funcs.Combine(auditUploadPath, Constants.HostPlanStateFileName);
                // Loading takes the same lock as saving, so within this keeper a read never
                // overlaps a write.
                return HostPlanStateLoader.Instance.LoadFromFileAndUpdate(path);
            }
        }

        #region IDispose

        protected virtual void Dispose(bool disposing)
        {
            // Plans are disposed but left in the dictionary; the flag makes any later Dispose call
            // do nothing.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    foreach (PlanInfo planInfo in this.Plans.Values)
                    {
                        planInfo.Dispose();
                    }
                }
                this.isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDispose
    }
}
