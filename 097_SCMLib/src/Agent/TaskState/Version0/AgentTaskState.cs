/*
 * Version 0 agent task state: it extends ServerTaskState with a TaskId, which the constructor
 * sets.
 */
using SCMLib.ServerSessions.TaskState.Version0;
using SCMLib.ServerSessions;
using System;
using System.Xml.Serialization;

namespace SCMLib.Agent.TaskState.Version0
{
    [Serializable]
    public class AgentTaskState : ServerTaskState, IAgentTaskState, IReadOnlyAgentTaskState
    {
        private Guid taskId;

        public AgentTaskState(string mpId, string serverName, Guid taskId) : base(mpId, serverName)
        {
            TaskId = taskId;
        }

        public Guid TaskId { get => taskId; set => taskId = value; }

        /// <summary>
        /// Derived from TaskId, so XmlSerializer leaves it out. It is true for any Guid other than
        /// Guid.Empty.
        /// </summary>
        [XmlIgnore]
        public bool HasTaskId
        {
            get => TaskId != Guid.Empty;
        }
    }
}
