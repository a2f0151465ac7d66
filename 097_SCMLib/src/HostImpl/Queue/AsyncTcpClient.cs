using System;
using System.Net.Sockets;

namespace SCMLib.HostImpl.Queue
{
    /// <summary>
    /// An asynchronous TCP connection attempt, used to see whether a server answers before it is
    /// processed.
    /// </summary>
    internal interface IAsyncTcpClient
    {
        IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state);

        void EndConnect(IAsyncResult asyncResult);

        void Close();
    }

    /// <summary>
    /// Connects over IPv4, or over IPv6 as well when asked to (a dual-mode socket).
    /// </summary>
    internal sealed class AsyncTcpClientMultiFamily : IAsyncTcpClient
    {
        private readonly TcpClient client;

        public AsyncTcpClientMultiFamily(bool useIPv6)
        {
            if (useIPv6)
            {
                client = new TcpClient(AddressFamily.InterNetworkV6);
                client.Client.DualMode = true;
            }
            else
            {
                client = new TcpClient(AddressFamily.InterNetwork);
            }
        }

        public IAsyncResult BeginConnect(string host, int port, AsyncCallback callback, object state)
        {
            return client.BeginConnect(host, port, callback, state);
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            client.EndConnect(asyncResult);
        }

        public void Close()
        {
            client.Close();
        }
    }
}
