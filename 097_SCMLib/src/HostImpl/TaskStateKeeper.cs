using SCMLib.HostImpl.Queue;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version4;
using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Task state keeper, unlike TaskStateConnector, also keeps Server Sessions for
    /// </summary>
    /// <typeparam name="M">Runtime type. It is always SCMLib.ServerSessions.Version4.ServerState</typeparam>
    /// <typeparam name="T">Base type</typeparam>
    /// <typeparam name="K">Read only type</typeparam>
    abstract class TaskStateKeeper<M, T, K>      
        where M : T, K
        where T : SCMLib.ServerSessions.TaskState.Version0.IServerTaskState
        where K : IReadOnlyBaseTaskState
    {
        /// <summary>
        /// From this request the queue can take all servers task state managed by. This collection can be accessed with TryGetState. This have to be locked by lockObj lock.
        /// </summary>
        protected Dictionary<PlanServer, M> fullServerList = new Dictionary<PlanServer, M>(new PlanServerComparer());
        /// <summary>
        /// Sessions are kept apart from states under the same key. Add never creates a session, and
        /// UpdateServerStateSession can store a session for a server that has no state.
        /// </summary>
        private Dictionary<PlanServer, ServerSession> serverSessions = new Dictionary<PlanServer, ServerSession>(new PlanServerComparer());

        /// <summary>
        /// Guards both dictionaries. Every internal member takes it before touching either one.
        /// </summary>
        protected object lockObj = new object();

        protected TaskStateKeeper()
        {
        }

                /// <summary>
        /// Server controller thread is removing offline TaskStates (no server is connected to it anymore and no unit is managing the task state). The Queue have to be refilled after it.
        /// </summary>
        /// <param name="planServer"></param>
        /// <returns></returns>
        internal bool Remove(PlanServer planServer)
        {
            lock (lockObj)
            {
                // The session is dropped even when no state exists. The return value reflects only
                // the state dictionary.
                serverSessions.Remove(planServer);
                return fullServerList.Remove(planServer);
            }
        }

        /// <summary>
        ///  Do not modify any object in returned list. It is only for updating the read-only states.
        /// </summary>
        /// <returns>A copy of all Task states</returns>
        internal System.Collections.Generic.ICollection<KeyValuePair<PlanServer, K>> GetServerCollection()
        {
            // The list is built under the lock so callers can enumerate it while other threads add
            // or remove servers.
            var retval = new List<KeyValuePair<PlanServer, K>>();
            lock (lockObj)
            {
                foreach (var kvp in fullServerList)
                {
                    retval.Add(new KeyValuePair<PlanServer, K>(kvp.Key, kvp.Value));
                }
            }
            return retval;
        }


        /// <summary>
        ///  Tries to get read-only Task State.
        /// </summary>
        /// <param name="ps">Requested state's key</param>
        /// <param name="retval">State if success</param>
        /// <returns>True if success.</returns>
        internal bool TryFindReadOnlyState(PlanServer ps, out K retval)
        {
            lock (lockObj)
            {
                M retvalT;
                if (fullServerList.TryGetValue(ps, out retvalT))
                {
                    retval = retvalT;
                    return true;
                }
            }
            // On a miss the out value is default(K), which is null for reference types.
            retval = default(K);
            return false;
        }

        internal bool TryFindState(PlanServer ps, out T retval)
        {
            lock (lockObj)
            {
                M retvalT;
                if (fullServerList.TryGetValue(ps, out retvalT))
                {
                    retval = retvalT;
                    return true;
                }
            }
            retval = default(T);
            return false;
        }

        internal void Add(PlanServer planServer, M newRuntime)
        {
            lock (lockObj)
            {
                // The indexer replaces an existing state for the same server instead of throwing
                // on a duplicate key.
                this.fullServerList[planServer] = newRuntime;
            }
        }

        internal bool TryFindServerSession(PlanServer ps, out ServerSession serverSession)
        {
            lock (lockObj)
            {
                return serverSessions.TryGetValue(ps, out serverSession);
            }
        }

        /// <summary>
        /// Takes no lock itself. Callers must already hold lockObj, as every caller in this class
        /// does.
        /// </summary>
        protected bool TryGetState(PlanServer ps, out T task)
        {
            M task2;
            if (fullServerList.TryGetValue(ps, out task2))
            {
                task = task2;
                return true;
            }
            else
            {
                task = default(T);
                return false;
            }
        }

        /// <summary>
        /// For updating server session of the queue
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="session"></param>
        internal void UpdateServerStateSession(PlanServer ps, ServerSession session)
        {
            lock (lockObj)
                this.serverSessions[ps] = session;
        }

        /// <summary>
        /// Queue is deleting LastSavedSitData and copy SavingSitData to LastSavedSitData
        /// </summary>
        /// <param name="ps"></param>
        /// <returns>True if TaskState for requested PlanServer was found</returns>
        internal bool ShiftLastSavedSitData(PlanServer ps)
        {
            lock (lockObj)
            {
                {
                    T task;
                    if (TryGetState(ps, out task))
                    {
                        // SavingSitData is left in place, so both fields hold the same timestamp
                        // until the next UpdateSavingSitData.
                        task.LastSavedSitData = task.SavingSitData;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Queue is deleting LastSavedAuditData and copy SavingAuditData to LastSavedAuditData
        /// </summary>
        /// <param name="ps"></param>
        /// <returns>True if TaskState for requested PlanServer was found</returns>
        internal bool ShiftLastSavedAuditData(PlanServer ps)
        {
            lock (lockObj)
            {
                {
                    T task;
                    if (TryGetState(ps, out task))
                    {
                        // SavingAuditData is left in place, so both fields hold the same timestamp
                        // until the next UpdateSavingAuditData.
                        task.LastSavedAuditData = task.SavingAuditData;
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Queue is modifying SavingSitData value
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="timestamp"></param>
        /// <returns>True if TaskState for requested PlanServer was found</returns>
        internal bool UpdateSavingSitData(PlanServer ps, DateTime timestamp)
        {
            lock (lockObj)
            {
                {
                    T task;
                    if (TryGetState(ps, out task))
                    {
                        task.SavingSitData = timestamp;
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Queue is modifying SavingAuditData value
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="timestamp"></param>
        /// <returns>True if TaskState for requested PlanServer was found</returns>
        internal bool UpdateSavingAuditData(PlanServer ps, DateTime timestamp)
        {
            lock (lockObj)
            {
                {
                    T task;
                    if (TryGetState(ps, out task))
                    {
                        task.SavingAuditData = timestamp;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// SC is changing server component's state
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="sc"></param>
        /// <param name="dcs"></param>
        /// <param name="isStateChanged">True if the status changed</param>
        /// <returns>True if TaskState for requested PlanServer was found</returns>
        internal bool UpdateComponentStatus(PlanServer ps, StatusComponent sc, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State dcs, out bool isStateChanged)
        {
            lock (lockObj)
            {
                // Assigned before the lookup so the out value is false when the server is unknown.
                isStateChanged = false;
                T task;
                if (TryGetState(ps, out task))
                {
                    // Whether the status really changed is decided by SetComponentStatus, not
                    // here.
                    isStateChanged = task.SetComponentStatus(sc, dcs);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Queue is modifying StateSyncRequired property
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="stateSyncRequired"></param>
        /// <returns></returns>
        internal bool UpdateStateSync(PlanServer ps, bool stateSyncRequired)
        {
            lock (lockObj)
            {
                T task;
                if (TryGetState(ps, out task))
                {
                    task.StateSyncRequired = stateSyncRequired;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Queue is modifying LastReportedDiscoveryFailure property
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        internal bool UpdateLastReportedDiscoveryFailure(PlanServer ps, DateTime timestamp)
        {
            lock (lockObj)
            {
                T task;
                if (TryGetState(ps, out task))
                {
                    task.LastReportedDiscoveryFailure = timestamp;
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Queue is setting last object level auditing autoconfiguration time
        /// </summary>
        /// <param name="ps"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        internal bool UpdateLastObjectLevelAuditAutoConf(PlanServer ps, DateTime timestamp)
        {
            lock (lockObj)
            {
                T task;
                if (TryGetState(ps, out task))
                {
                    task.LastAuditAutoConf = timestamp;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Queue switches the data for uploading
        /// </summary>
        /// <param name="planId">Queue  id</param>
        internal void ShiftUploadingAuditData(string planId)
        {
            // Applies to every server of the plan. MonitoringPlanId is compared with string ==,
            // which is ordinal and case-sensitive.
            lock (lockObj)
            {
                foreach (var kvp in fullServerList)
                {
                    if (kvp.Key.MonitoringPlanId == planId)
                    {
                        T state = kvp.Value;
                        // Audit timestamps move through LastSaved, then Uploading, then
                        // LastUploaded. Calling ShiftLastUploadedAuditData before this step would
                        // record the previous batch as uploaded.
                        state.UploadingAuditData = state.LastSavedAuditData;
                    }
                }
            }
        }

        /// <summary>
        /// Queue is finising the data uploading for all servers.
        /// </summary>
        /// <param name="planId">Queue id</param>
        internal void ShiftLastUploadedAuditData(string planId)
        {
            lock (lockObj)
            {
                foreach (var kvp in fullServerList)
                {
                    if (kvp.Key.MonitoringPlanId == planId)
                    {
                        T state = kvp.Value;
                        state.LastUploadedAuditData = state.UploadingAuditData;
                    }
                }
            }
        }

    }
}
