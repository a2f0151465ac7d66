/*
 * Keeps an in-memory registry of the agent's monitoring plans, each pairing a plan configuration
 * with its persisted plan state. AgentPlanInfoKeeper.CreatePlan must register a plan before
 * UpdatePlan or the per-plan update methods run, because those throw ArgumentOutOfRangeException
 * for an unknown plan id. UpdatePlan installs the configuration, error routing and omit lists and,
 * outside hub mode, rebuilds the item and server maps through AgentPlanInfo.InitServers. Status
 * changes from item discovery errors and from UpdatePlanState are written back through the
 * keeper's SavePlanState, which serializes storage writes with a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Ellavan.WSA.Common;
using SCMLib.Agent.PlanConfig;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.Agent.PlanState.Version0;
using SCMLib.ConfServer.DataCollection;
using SCMLib.HostImpl;
using SCMLib.Omits;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.Streams.Util;
using Ellavan.Common;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// Per-plan runtime view holding the current configuration, the mutable plan state and the item
    /// and server maps inherited from BasePlanInfo. The keeper replaces PlanConfig on this same
    /// object during each UpdatePlan, so anyone holding the object sees the new configuration.
    /// </summary>
    internal class AgentPlanInfo : BasePlanInfo
    {
        AgentPlanConfig agentPlanConfig;
        IAgentPlanState agentPlanState;
        bool currentAgentIsServingThisMp = true;

        public AgentPlanInfo(AgentPlanConfig agentPlanConfig, AgentPlanState agentPlanState)
        {
            PlanId = agentPlanConfig.MonitoringPlanId;
            PlanConfig = agentPlanConfig;
            PlanState = agentPlanState;
        }

        public AgentPlanConfig PlanConfig { get => agentPlanConfig; set => agentPlanConfig = value; }

        public IAgentPlanState PlanState { get => agentPlanState; protected set => agentPlanState = value; }

        public ICollection<string> ItemIds => itemIdToServers.Keys;

        // Used only for additional logging
        public bool CurrentAgentIsServingThisMp { get => currentAgentIsServingThisMp; set => currentAgentIsServingThisMp = value; }

        /// <summary>
        /// Treats a name as local when the compression list maps it to itself as hub, or when it
        /// appears among the plan's agent aliases, both compared case-insensitively; with alias
        /// "srv1", CheckLocal("SRV1") is true. OmitListProvider is the one assigned by the keeper's
        /// UpdatePlan, so this depends on that call having run.
        /// </summary>
        public bool CheckLocal(string name)
        {
            var hub = OmitListProvider.GetCompressionList().GetHub(name);
            return StringComparer.OrdinalIgnoreCase.Equals(name, hub) ||
                   PlanConfig.AgentAliases.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rebuilds the server-to-items and item-to-servers maps from the configured items. Each
        /// valid item contributes exactly one server, its TargetServer, and items with an invalid
        /// target are skipped with a trace. Server keys compare case-insensitively and item ids
        /// ordinally, so "HostA" and "hosta" share one server entry, while item ids that differ
        /// only in case stay separate.
        /// </summary>
        internal void InitServers(IEnumerable<PlanConfig.Version2.MonitoringPlanItem> items, IErrorListener errorListener)
        {
            var serverInfos = new Dictionary<string, List<ItemInfo>>(StringComparer.OrdinalIgnoreCase);
            var itemInfos = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            // Target server for change log are different
            foreach (var item in items)
            {
                Tracer.TraceInfo(Tracer.Level.Level50, "Init " + PlanId + " " + item.ItemDisplayName + " id=" + item.ItemId);

                if (item.IsTargetInvalid())
                {
                    // Already reported at load time 
                    Tracer.TraceInfo("Item with id=" + item.ItemId + " have EMPTY TargetServer field");
                    continue;
                }

                var displayInfo = new ItemDisplayInfo(item.ItemDisplayType, item.ItemDisplayName, item.ItemId);
                var servers = new List<string> { item.TargetServer };
                Tracer.TraceInfo(Tracer.Level.Level50, "Init Target servers: " + string.Join(", ", servers));
                var info = new ItemInfo
                {
                    Displayinfo = displayInfo,
                };

                foreach (var server in servers)
                    AddItemInfo(serverInfos, itemInfos, server, info);
            }

            // Results are gathered in local dictionaries first and copied into the shared maps
            // only after the loop, so entries from the previous configuration are replaced here in
            // one pass.
            serverToItems.Clear();
            foreach (var pair in serverInfos)
            {
                serverToItems.TryAdd(pair.Key, pair.Value);
            }

            // At full trace level the old item map is logged before it is cleared, and each new
            // entry is logged as it is added below, giving a before and after view.
            if (Tracer.TraceLevel == 100)
            {
                foreach (var pair in itemIdToServers)
                {
                    Tracer.TraceInfo(Tracer.Level.Level100, $"<<<<<<<<<<<<<<<<<<<<<<< item {pair.Key} has {string.Join(", ", pair.Value)} servers");
                }
            }

            itemIdToServers.Clear();
            foreach (var pair in itemInfos)
            {
                itemIdToServers.TryAdd(pair.Key, pair.Value);
                Tracer.TraceInfo(Tracer.Level.Level100, $"<<<<<<<<<<<<<<<<<<<<<<< item {pair.Key} has {string.Join(", ", pair.Value)} servers");
            }
        }
    }

    /// <summary>
    /// Owns every AgentPlanInfo, keyed by monitoring plan id with ordinal, case-sensitive
    /// comparison, and persists plan state and configuration. Separate locks for state and config
    /// storage mean a config save does not wait for a state save.
    /// </summary>
    internal class AgentPlanInfoKeeper
    {
        readonly object planStateStorageLocker = new object();
        object planConfigStorageLocker = new object();

        public ConcurrentDictionary<string, AgentPlanInfo> Plans =
            new ConcurrentDictionary<string, AgentPlanInfo>(StringComparer.Ordinal);

        /// <summary>
        /// MpList and PlanList return copies, so callers can iterate them while plans are being
        /// added.
        /// </summary>
        public ICollection<string> MpList => new List<string>(Plans.Keys);

        public ICollection<AgentPlanInfo> PlanList => new List<AgentPlanInfo>(Plans.Values);

        public ICollection<string> ActivePlanIdList => Plans.Values
                                                            .Where(x => x.PlanConfig.Active)
                                                            .Select(x => x.PlanId)
                                                            .ToList();

        public bool TryFindPlanInfo(string mpId, out AgentPlanInfo planInfo) => Plans.TryGetValue(mpId, out planInfo);

        public bool TryFindAgentPlanConfig(string mpId, out AgentPlanConfig agentPlanConfig)
        {
            agentPlanConfig = null;
            if (TryFindPlanInfo(mpId, out var planInfo))
            {
                agentPlanConfig = planInfo.PlanConfig;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the persisted state for the plan or starts a fresh one. With existing state, item
        /// statuses for every configured item that has an id are dropped, and every entry in
        /// ComponentStatuses is set to Completed. TryAdd leaves an existing entry for the same plan
        /// id untouched, so a second call for one id keeps the first AgentPlanInfo.
        /// </summary>
        public void CreatePlan(AgentPlanConfig agentPlanConfig)
        {
            var planState = AgentConfigurator.LoadPlanState(agentPlanConfig.MonitoringPlanId);
            if (planState == null)
            {
                planState = new AgentPlanState(agentPlanConfig.MonitoringPlanId);
            }
            else
            {
                var planItems = agentPlanConfig.ItemList.Where(x => x.ItemId != null);
                foreach (var item in planItems)
                {
                    planState.RemoveItemComponentStatuses(item.ItemId);
                }

                // In case that agent crased during data collection, mark collection status for all components in the given plan as completed 
                foreach (var status in planState.ComponentStatuses.StatusComponentList)
                {
                    status.Status = DataCollectionStatus.Completed;
                }
            }

            Plans.TryAdd(agentPlanConfig.MonitoringPlanId, new AgentPlanInfo(agentPlanConfig, planState));
        }

        /// <summary>
        /// Requires CreatePlan to have registered the plan id first. Errors go to errorOutput and,
        /// through the composite listener, to an ItemDiscoveryErrorListener that turns health-log
        /// errors into ItemDiscovery statuses. In hub mode the item and server maps are not rebuilt
        /// and keep whatever they held before.
        /// </summary>
        public AgentPlanInfo UpdatePlan(AgentPlanConfig agentPlanConfig, IOutputConveyer<Error> errorOutput, bool isHub)
        {
            if (!Plans.TryGetValue(agentPlanConfig.MonitoringPlanId, out var planInfo))
                throw new ArgumentOutOfRangeException(nameof(agentPlanConfig), agentPlanConfig.MonitoringPlanId, null);


            planInfo.PlanConfig = agentPlanConfig;
            planInfo.ErrorListener = new ErrorOutputToListener(errorOutput);
            var statusListener = new ItemDiscoveryErrorListener(this, planInfo);
            var fullErrorListener = ErrorOutputToListener.CreateCompositeErrorListener(planInfo.ErrorListener, statusListener);
            planInfo.OmitListProvider = new AgentOmitListProvider(agentPlanConfig.MonitoringPlanName,
                agentPlanConfig.OmitReportLines, agentPlanConfig.OmitStoreLines, agentPlanConfig.CustomRegistryKeyLines,
                agentPlanConfig.OmitCollectLines, agentPlanConfig.OmitSitCollectLines, agentPlanConfig.OmitErrorLines,
                agentPlanConfig.CompressionListLines, fullErrorListener);



            if (!isHub)
            {
                var filteredErrorListener = planInfo.CreateFilteredErrorListener(fullErrorListener);
                planInfo.InitServers(agentPlanConfig.ItemList, filteredErrorListener);
            }

            return planInfo;
        }

        /// <summary>
        /// Reconciles stored statuses with the given item ids and saves once at the end. For an
        /// active plan, ids without a status in the freshly created listener get ItemDiscovery
        /// Completed, and items that ItemIsEmpty reports get ItemServers Completed. For an inactive
        /// plan, plan-level statuses and the statuses of each given id are removed.
        /// </summary>
        public void UpdatePlanState(AgentPlanInfo planInfo, IEnumerable<string> itemIds)
        {
            var listener = new ItemDiscoveryErrorListener(this, planInfo);

            // add status if it is not stored
            if (planInfo.PlanConfig.Active)
            {
                foreach (var id in itemIds)
                {
                    if (!listener.TryGetItemStatus(id, out _))
                    {
                        planInfo.PlanState.SetItemComponentStatus(id, StatusComponent.ItemDiscovery, DataCollectionStatus.Completed);
                    }

                    // status can be logged in-band (status in AgentPlanState), but fact is unknown without storage
                    if (planInfo.ItemIsEmpty(id)) 
                    {
                        planInfo.PlanState.SetItemComponentStatus(id, StatusComponent.ItemServers, DataCollectionStatus.Completed);
                    }

                }
            }
            else
            {
                // When plan became inactive - remove all statuses
                planInfo.PlanState.RemoveComponentStatuses();

                // When data become obsolete it will be removed automatically in other places
                foreach (var id in itemIds)
                {
                    planInfo.PlanState.RemoveItemComponentStatuses(id);
                }
            }

            // remove info about deleted items (they are not consumed) - this call is mandatory here, because some items can be deleted when plans were deactivated
            var removeds = planInfo.PlanState.GetItemStatuses().Keys.Except(itemIds);
            // Example: stored statuses for items A, B and C with itemIds {A, C} leave B to be
            // removed here.
            foreach(var removed in removeds)
            {
                planInfo.PlanState.RemoveItemStatus(removed);
            }

            SavePlanState(planInfo.PlanState);
        }

        /// <summary>
        /// The Update methods share one pattern: look up the plan, throw
        /// ArgumentOutOfRangeException if it is unknown, change state fields, then save the whole
        /// state immediately.
        /// </summary>
        public void UpdateLastConfigUpdate(string mpId, DateTime lastConfigUpdate)
        {
            if (!TryFindPlanInfo(mpId, out var planInfo))
                throw new ArgumentOutOfRangeException(nameof(mpId), mpId, null);


            planInfo.PlanState.LastConfigUpdate = lastConfigUpdate;
            SavePlanState(planInfo.PlanState);
        }

        public void UpdateLastConfigUpdateAttempt(string mpId, DateTime lastConfigUpdateAttempt)
        {
            if (!TryFindPlanInfo(mpId, out var planInfo))
                throw new ArgumentOutOfRangeException(nameof(mpId), mpId, null);


            planInfo.PlanState.LastConfigUpdateAttempt = lastConfigUpdateAttempt;
            SavePlanState(planInfo.PlanState);
        }

        public void UpdateForcedLaunch(string mpId, DateTime forcedLaunch, DateTime forcedLaunchCallerTime)
        {
            if (!TryFindPlanInfo(mpId, out var planInfo))
                throw new ArgumentOutOfRangeException(nameof(mpId), mpId, null);


            planInfo.PlanState.ForcedLaunch = forcedLaunch;
            planInfo.PlanState.ForcedLaunchCallerTime = forcedLaunchCallerTime;
            SavePlanState(planInfo.PlanState);
        }

        public void ShiftLastCompletedForcedLaunch(string mpId)
        {
            if (!TryFindPlanInfo(mpId, out var planInfo))
                throw new ArgumentOutOfRangeException(nameof(mpId), mpId, null);

            planInfo.PlanState.ShiftLastCompletedForcedLaunch();
            SavePlanState(planInfo.PlanState);
        }

        /// <summary>
        /// Unlike the Update methods, this returns false for an unknown id instead of throwing, so
        /// the discovery listener can call it without handling an exception.
        /// </summary>
        public bool TrySavePlanState(string mpId)
        {
            if (TryFindPlanInfo(mpId, out var planInfo))
            {
                SavePlanState(planInfo.PlanState);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Casts to AgentPlanState, so a PlanState of any other IAgentPlanState type throws
        /// InvalidCastException here.
        /// </summary>
        private void SavePlanState(IAgentPlanState planState)
        {
            SavePlanState((AgentPlanState)planState);
        }

        private void SavePlanState(AgentPlanState planState)
        {
            // One lock shared by all plans serializes every state write, including writes
            // triggered from discovery listeners.
            lock (planStateStorageLocker)
            {
                AgentConfigurator.SavePlanState(planState);
            }
        }

        internal void SavePlanConfig(AgentPlanConfig planConfig)
        {
            lock (planConfigStorageLocker)
            {
                AgentConfigurator.SavePlanConfig(planConfig);
            }
        }

        /// <summary>
        /// Created for each plan update or state reconciliation. For each health-log error tied to
        /// an item, it folds the error's severity into that item's ItemDiscovery status, saves the
        /// plan state when SetItemComponentStatus returns true, and records the latest status in
        /// its own map. Each instance starts with an empty map, so TryGetItemStatus only knows
        /// statuses that this instance computed.
        /// </summary>
        private sealed class ItemDiscoveryErrorListener : IErrorListener
        {
            private readonly Dictionary<string, DataCollectionStatus> itemIdStatusMap = new Dictionary<string, DataCollectionStatus>(StringComparer.Ordinal);
            AgentPlanInfo agentPlanInfo;
            AgentPlanInfoKeeper keeper;
            public ItemDiscoveryErrorListener(AgentPlanInfoKeeper keeper, AgentPlanInfo agentPlanInfo)
            {
                this.keeper = keeper;
                this.agentPlanInfo = agentPlanInfo;
            }


            public bool TryGetItemStatus(string itemId, out DataCollectionStatus status)
            {
                lock (itemIdStatusMap)
                {
                    return itemIdStatusMap.TryGetValue(itemId, out status);
                }
            }

            public void Add(Error error)
            {
                // Errors of other types, and health-log errors without an item id, leave all
                // statuses unchanged.
                if (!(error is HealthLogError healthLog) || healthLog.ItemId == null)
                {
                    return;
                }

                var newStatus = SummaryStatusUpdater.GetNewStatus(
                                                                        agentPlanInfo.PlanState.GetItemComponentStatus(healthLog.ItemId, StatusComponent.ItemDiscovery),
                                                                        healthLog.Severity
                                                                 );


                if (agentPlanInfo.PlanState.SetItemComponentStatus(healthLog.ItemId, StatusComponent.ItemDiscovery, newStatus))
                {
                    keeper.TrySavePlanState(agentPlanInfo.PlanId);
                }
                // The lock keeps reads in TryGetItemStatus consistent with concurrent Add calls;
                // the plan-state update above runs outside this lock.
                lock (itemIdStatusMap)
                {
                    itemIdStatusMap[healthLog.ItemId] = newStatus;
                }
            }
        }
    }
}
