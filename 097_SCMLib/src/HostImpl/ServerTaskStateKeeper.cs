/*
 * Keeps per-server task state through the TaskStateKeeper base class and stores it as
 * TaskState.xml in a given folder. Lookups and updates lock the base lockObj, while file writes
 * lock a separate saveLock, so a slow save does not hold up lookups.
 */
using System;
using SCMLib.ServerSessions.TaskState;
using SCMLib.ServerSessions.TaskState.Version0;

namespace SCMLib.HostImpl
{
    internal class ServerTaskStateKeeper : TaskStateKeeper<ServerTaskState, IServerTaskState, IReadOnlyServerTaskState>
    {
        internal const string ServerTaskStateFileName = "TaskState.xml";
        private object saveLock = new object();

        /// <summary>
        /// Returns false without writing when the server has no state. Otherwise the state is found
        /// under lockObj and written after that lock is released.
        /// </summary>
        internal bool TrySaveState(string storageDir, Queue.PlanServer server)
        {
            ServerTaskState value;
            lock (lockObj)
            {
                if (!fullServerList.TryGetValue(server, out value))
                {
                    return false;
                }
            }

            SaveTaskState(storageDir, value);
            return true;
        }

        protected virtual void SaveTaskState(string dataFolder, ServerTaskState taskState)
        {
            // Serialises concurrent writers so that two saves never write the file at the same
            // time.
            lock (saveLock)
            {
                ServerTaskStateLoader.Instance.SaveToFile(taskState, Funcs.Combine(dataFolder, "TaskState.xml"));
            }
        }

        internal static ServerTaskState LoadTaskState(string dataFolder)
        {
            // Reads the same file name that SaveTaskState writes, ServerTaskStateFileName.
            return ServerTaskStateLoader.Instance.LoadFromFileAndUpdate(Funcs.Combine(dataFolder, "TaskState.xml"));
        }

        /// <summary>
        /// Returns false when no state exists for the server, and then nothing is changed.
        /// </summary>
        internal bool UpdateAgentServerName(Queue.PlanServer serverFullName, string serverName)
        {
            lock (lockObj)
            {
                if (TryGetState(serverFullName, out var state))
                {
                    state.AgentServerName = serverName;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the server has no state.
        /// </summary>
        internal void UpdateDiscoverySuccessDate(Queue.PlanServer serverFullName, DateTime successDate)
        {
            lock (lockObj)
            {
                if (TryGetState(serverFullName, out var state))
                {
                    state.LastDiscoverySuccess = successDate;
                }
            }
        }
    }
}
