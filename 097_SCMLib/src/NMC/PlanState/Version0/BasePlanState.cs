/*
 * Abstract serializable plan state that ties a monitoring plan ID to plan-level component statuses
 * and per-item statuses. Most methods forward to one of the two status containers. Those
 * containers are created on first read and replaced by an empty one when set to null, so callers
 * never get null from them. GetItemStatuses merges each item's total status with the plan-level
 * total. Clone gives the copy its own containers, and the XmlInclude attributes let the serializer
 * write AgentPlanState and HostPlanState where this base type is declared.
 */
using System;
using System.Collections.Generic;
using SCMLib.Agent.PlanState.Version0;
using SCMLib.ConfServer.DataCollection;
using SCMLib.HostImpl;
using SCMLib.ServerSessions;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.NMC.PlanState.Version0
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(AgentPlanState))]
    [System.Xml.Serialization.XmlInclude(typeof(HostPlanState))]
    /// <summary>
    /// Serializable class holding info about monitoring session planning
    /// </summary>
    public abstract partial class BasePlanState : IBasePlanState, ICloneable
    {
        private StatusComponentData componentStatuses;
        private ItemStatusData itemStatuses;
        private string monitoringPlanId;

        /// <summary>Used for XML deserialization.</summary>
        protected BasePlanState()
        {
        }

        public BasePlanState(string mpId)
            : this()
        {
            MonitoringPlanId = mpId;
        }

        public StatusComponentData ComponentStatuses
        {
            // Created lazily, so a state read back from XML without this element still returns a
            // usable container.
            get { return componentStatuses ?? (componentStatuses = new StatusComponentData()); }
            // A null assignment becomes an empty container, keeping the getter free of null.
            set { componentStatuses = value ?? new StatusComponentData(); }
        }

        public ItemStatusData ItemStatuses
        {
            get { return itemStatuses ?? (itemStatuses = new ItemStatusData()); }
            set { itemStatuses = value ?? new ItemStatusData(); }
        }

        /// <summary>
        /// Monitoring plan ID
        /// </summary>
        public string MonitoringPlanId { get { return monitoringPlanId; } set { monitoringPlanId = value; } }

        public DataCollectionStatus GetComponentStatus(StatusComponent sc)
        {
            return ComponentStatuses.GetComponentStatus(sc);
        }

        public bool SetComponentStatus(StatusComponent sc, DataCollectionStatus dcs)
        {
            return ComponentStatuses.SetComponentStatus(sc, dcs);
        }

        public bool RemoveComponentStatuses()
        {
            return ComponentStatuses.RemoveComponentStatuses();
        }

        public IDictionary<string, DataCollectionStatus> GetItemStatuses()
        {
            var topLevelStatus = ComponentStatuses.GetTotalStatus();
            // Keys are compared ordinally here, while the item container builds its own map
            // case-insensitively before the keys are copied over.
            var result = new Dictionary<string, DataCollectionStatus>(StringComparer.Ordinal);
            foreach (var itemStatus in ItemStatuses.GetItemStatuses())
            {
                // Each item's own total is adjusted by the plan-wide total, so the reported value
                // depends on both levels and not only on the item.
                result[itemStatus.Key] = SummaryStatusUpdater.GetNewStatus(itemStatus.Value, topLevelStatus);
            }
            return result;
        }

        public DataCollectionStatus GetItemComponentStatus(string itemId, StatusComponent sc)
        {
            // An item with no entry reads as Completed.
            return ItemStatuses.GetItemComponentStatus(itemId, sc);
        }
        public bool SetItemComponentStatus(string itemId, StatusComponent sc, DataCollectionStatus dcs)
        {
            // Creates the item entry if no item with this exact ID exists yet.
            return ItemStatuses.SetItemStatus(itemId, sc, dcs);
        }

        public bool RemoveItemStatus(string itemId)
        {
            return ItemStatuses.RemoveItemStatus(itemId);
        }

        public bool RemoveItemComponentStatuses(string itemId)
        {
            return ItemStatuses.RemoveComponentStatuses(itemId);
        }

        /// <summary>
        ///    Clones all the instance.
        /// </summary>
        /// <returns>Clone of object.</returns>
        public object Clone()
        {
            // MemberwiseClone copies references, so without the next two lines the copy would
            // share both status containers with the original.
            var objectClone = (BasePlanState)MemberwiseClone();

            objectClone.ComponentStatuses = (StatusComponentData)ComponentStatuses.Clone();
            objectClone.ItemStatuses = (ItemStatusData)ItemStatuses.Clone();

            return objectClone;
        }
    }
}
