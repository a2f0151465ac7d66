/*
 * Extends the generic task-state keeper so the state of one plan/server pair can be written to
 * disk through AgentConfigurator.
 */
using SCMLib.Agent.TaskState.Version0;
using SCMLib.HostImpl;
using SCMLib.HostImpl.Queue;

namespace SCMLib.Agent.Impl
{
	internal class AgentTaskStateKeeper : TaskStateKeeper<AgentTaskState, IAgentTaskState, IReadOnlyAgentTaskState>
	{
		/// <summary>
		/// Serializes disk writes separately from the base lock, so a slow save does not block
		/// lookups.
		/// </summary>
		private object lockWrite = new object();

		public AgentTaskStateKeeper()
		{
		}

		/// <summary>
		/// Returns false when the pair is unknown. The lookup runs under the base lock and the save
		/// under lockWrite.
		/// </summary>
		internal bool TrySaveState(PlanServer key)
		{
			AgentTaskState val;
			lock (lockObj)
			{
				if (!fullServerList.TryGetValue(key, out val))
				{
					return false;
				}
			}

			TrySaveState(val);

			return true;
		}

		private void TrySaveState(AgentTaskState state)
		{
			lock (lockWrite)
			{
				AgentConfigurator.SaveTaskState(state);
			}
		}
	}
}
