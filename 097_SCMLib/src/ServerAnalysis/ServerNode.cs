using System;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// A node of a server session that stands for a server (with its identity data).
    /// </summary>
    [Serializable]
    public class ServerNode : Node
    {
        public ServerNode()
        {
        }

        public ServerNode(Node node) : base(node)
        {
        }
    }
}
