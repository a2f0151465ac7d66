/*
 * Holds the per-server work items a queue processes, and gives two ways to order them. Each
 * ServerState pairs a plan server record with a cloneable task state, and Clone gives a deep copy
 * of both. The comparers sort entries ascending by one of two timestamps on the task state,
 * earlier first, via DateTime.Compare.
 */
using System;
using System.Collections.Generic;
using SCMLib;
using SCMLib.ServerSessions;

namespace SCMLib.HostImpl.Queue
{
    #region comparers

    /// <summary>
    /// Orders by LastSavedSitData; ServerStateByTimeComparer below is identical except that it uses
    /// LastSavedAuditData.
    /// </summary>
    internal class ServerStateByTimeComparer2<T> : IComparer<ServerState<T>> where T : IReadOnlyBaseTaskState
    {
        public int Compare(ServerState<T> a, ServerState<T> b)
        {
            var lds1 = a.State.LastSavedSitData;
            var lds2 = b.State.LastSavedSitData;

            return DateTime.Compare(lds1, lds2);
        }
    }

    internal class ServerStateByTimeComparer<T> : IComparer<ServerState<T>> where T : IReadOnlyBaseTaskState
    {
        public int Compare(ServerState<T> a, ServerState<T> b)
        {
            var lds1 = a.State.LastSavedAuditData;
            var lds2 = b.State.LastSavedAuditData;

            return DateTime.Compare(lds1, lds2);
        }
    }

    #endregion comparers

    /// Server state processed by queue
    internal class ServerState<T> : ICloneable where T : ICloneable
    {
        public ServerState(PlanServer wps, T task)
        {
            PlanServerData = wps;

            if (task == null)
                throw new ArgumentNullException("task");

            State = task;
        }

        public PlanServer PlanServerData { get; protected set; }

        public string MonitoringPlanId { get { return PlanServerData.MonitoringPlanId; } }

        public string ServerName { get { return PlanServerData.ServerName; } }

        public T State { get; protected set; }

        /// Deep copy of this object
        public virtual object Clone()
        {
            // MemberwiseClone copies only references, so both reference members are replaced with
            // their own clones; without this the copy would share the server record and task state
            // with the original.
            ServerState<T> copy = (ServerState<T>)MemberwiseClone();
            copy.PlanServerData = (PlanServer)copy.PlanServerData.Clone();
            copy.State = (T)copy.State.Clone();

            return copy;
        }
    }
}
