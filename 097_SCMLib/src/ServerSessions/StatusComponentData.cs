/*
 * Lock-guarded list of per-component statuses, from which an overall status is computed.
 * SetComponentStatus adds a component's entry or updates the existing one, so it keeps at most one
 * entry per component. GetComponentStatus reads one entry and falls back to Completed.
 * GetTotalStatus passes every entry's status to SummaryStatusUpdater.SumUpStatus. All methods
 * except DebuggerDisplay and StatusComponentList hold collectionLock.
 */
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using System.Diagnostics;

namespace SCMLib.ServerSessions
{
    [Serializable]
    [DebuggerDisplay("TotalStatus: {GetTotalStatus()} | {DebuggerDisplay}")]
    public class StatusComponentData : ICloneable
    {
        private object collectionLock = new object();
        private Collection<ComponentStatusValue> statusComponentList = new Collection<ComponentStatusValue>();

        public StatusComponentData()
        {
        }

        /// <summary>
        /// Builds text such as "A : X | B : Y". Each entry is appended with a trailing " | ", then
        /// the last three characters are removed, so two entries leave a single separator. An empty
        /// list gives a fixed placeholder instead, and the list is read without taking the lock.
        /// </summary>
        public string DebuggerDisplay
        {
            get
            {
                ComponentStatusValue val;
                StringBuilder strVals = new StringBuilder();
                foreach (var componentStatusValue in StatusComponentList)
                {
                    val = componentStatusValue;
                    strVals.Append(val.Component);
                    strVals.Append(" : ");
                    strVals.Append(val.Status);
                    strVals.Append(" | ");
                }
                if (strVals.Length > 0)
                {
                    strVals.Remove(strVals.Length - 3, 3);
                }
                else
                {
                    strVals.Append("STATUS COLLECTION IS EMPTY");
                }
                return strVals.ToString();
            }
        }
        public Collection<ComponentStatusValue> StatusComponentList
        {
            get { return this.statusComponentList; }
        }
		
		public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State GetComponentStatus(StatusComponent sc)
		{
            lock (collectionLock)   // Think atomically
            {
                var componentStatus = statusComponentList.FirstOrDefault(x => x.Component == sc)?.Status
                   ?? EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State.Completed;
                return componentStatus; // Assume complete if nothing relevant
            }
		}
		
		/// <summary>
		/// Returns true when the entry is new or its status changes, and false when the same value
		/// is set again. When a component has more than one entry, only the first one found is
		/// updated.
		/// </summary>
		public bool SetComponentStatus(StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State dcs)
		{
            lock (collectionLock)    // Think atomically
            {
                var value = statusComponentList.FirstOrDefault(x => x.Component == sc);
                if (value == null)
                {
                    statusComponentList.Add(new ComponentStatusValue(sc, dcs));
                    return true;    // Added new status for component
                }
                else
                {
                    bool result = value.Status != dcs;
                    value.Status = dcs; // Update status for component
                    return result;
                }
            }
		}

        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State GetTotalStatus()
        {
            lock (collectionLock)    // Think atomically
            {
                return HostImpl.SummaryStatusUpdater.SumUpStatus(statusComponentList.Select(x => x.Status).ToArray());
            }
        }

        /// <summary>
        /// Returns whether anything was removed; an empty list is left as it is and gives false.
        /// </summary>
        public bool RemoveComponentStatuses()
        {
            lock (collectionLock)    // Think atomically
            {
                if (statusComponentList.Count == 0)
                    return false;
                statusComponentList.Clear();
                return true;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies the list reference, so the clone gets a new list of cloned
        /// entries. Without that step, status changes on the clone would also change the original.
        /// </summary>
        public virtual object Clone()
        {
            lock (collectionLock)    // Think atomically
            {
                StatusComponentData clone = (StatusComponentData)this.MemberwiseClone();
                clone.statusComponentList = new Collection<ComponentStatusValue>();
                if (this.statusComponentList != null)
                {
                    foreach (ComponentStatusValue item in this.statusComponentList)
                    {
                        clone.statusComponentList.Add((ComponentStatusValue)item.Clone());
                    }
                }
                return clone;
            }
        }
        #endregion
    }
}
