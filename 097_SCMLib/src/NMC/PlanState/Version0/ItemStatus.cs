/*
 * Records one item's status: its ID and a container of per-component statuses, with GetTotalStatus
 * reporting the container's combined result. The container is created with the object, created
 * again on read if it is null, and replaced by an empty one when set to null. Clone copies the
 * object memberwise and then gives the copy its own clone of the container, so changing component
 * statuses on the copy does not affect the original.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using SCMLib.ConfServer.DataCollection;
using SCMLib.ServerSessions;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.NMC.PlanState.Version0
{
    [Serializable]
    [DebuggerDisplay("Item ID: {ItemId} - {GetTotalStatus()}")]
    public class ItemStatus
    {
        private string itemId;
        private StatusComponentData componentStatuses = new StatusComponentData();

        /// <summary>
        /// Leaves ItemId null, and the component container comes from the field initializer.
        /// </summary>
        protected ItemStatus()
        {
        }

        public ItemStatus(string itemId)
        {
            ItemId = itemId;
        }

        public string ItemId { get { return itemId; } set { itemId = value; } }

        public StatusComponentData ComponentStatuses
        {
            get
            {
                // Covers the case where serialization or a subclass left the field null.
                return componentStatuses ?? (componentStatuses = new StatusComponentData());
            }
            set 
            { 
                componentStatuses = value ?? new StatusComponentData();
            }
        }

        public DataCollectionStatus GetComponentStatus(StatusComponent sc)
        {
            return ComponentStatuses.GetComponentStatus(sc);
        }

        public bool SetComponentStatus(StatusComponent sc, DataCollectionStatus dcs)
        {
            // The boolean result comes straight from the component container.
            return ComponentStatuses.SetComponentStatus(sc, dcs);
        }

        public DataCollectionStatus GetTotalStatus()
        {
            return ComponentStatuses.GetTotalStatus();
        }

        public virtual object Clone()
        {
            // The ID string is shared with the original, which is harmless because strings are
            // immutable.
            var objectClone = (ItemStatus)MemberwiseClone();

            if (ComponentStatuses != null)
            {
                objectClone.ComponentStatuses = (StatusComponentData)ComponentStatuses.Clone();
            }

            return objectClone;
        }
        
    } // class ItemStatus
} // namespace SCMLib.NMC.PlanState.Version0
