using System;

namespace SCMLib.HostImpl.Queue
{
    /// <summary>
    /// A connection attempt to a server before it is processed: started, then ended when completed
    /// or timed out.
    /// </summary>
    public interface IServerDiscoveryState : IDisposable
    {
        string Server { get; }
        bool IsCompleted { get; }
        bool IsTimeOut { get; }
        void BeginConnection();
        bool EndConnection(bool throwPeerErrors);
    }
}
