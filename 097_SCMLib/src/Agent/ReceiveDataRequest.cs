/*
 * Serializable request that names an agent, a data stream Guid, and an Offset and Length. Their
 * values are stored without any checks.
 */
using System;

namespace SCMLib.Agent
{
    [Serializable]
    class ReceiveDataRequest
    {
        private string agentId;
        private Guid dataStreamId;
        private long offset;
        private long length;

        public string AgentId { get => agentId; set => agentId = value; }
        public Guid DataStreamId { get => dataStreamId; set => dataStreamId = value; }
        public long Offset { get => offset; set => offset = value; }
        public long Length { get => length; set => length = value; }
    }
}
