/*
 * Tracks one asynchronous probe that checks whether a server accepts a TCP connection on port 445.
 * BeginConnection starts an attempt and stamps its start time, and callers then poll IsCompleted
 * and IsTimeOut. EndConnection collects the outcome, closes the client and clears the pending
 * attempt. CreateInstance builds instances unless a hook set through SetHook replaces the factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;

namespace SCMLib.HostImpl.Queue
{
    [ExcludeFromCodeCoverage]
    internal sealed class ServerDiscoveryState : IServerDiscoveryState
    {
        private readonly TimeSpan timeOut;
        private DateTime requestLastTime;

        private IAsyncResult asyncResult;
        private Exception asyncResultFailureCause;
        private readonly string server;

        public ServerDiscoveryState(string server, TimeSpan timeOut)
        {
            this.server = server;
            this.timeOut = timeOut;
        }

        public string Server => this.server;

        public bool IsCompleted
        {
            // Also true when no attempt is pending, so after EndConnection or before any
            // BeginConnection a poller does not wait.
            get { return this.asyncResult == null || this.asyncResult.IsCompleted; }
        }

        public bool IsTimeOut
        {
            // Duration makes the gap absolute, so a clock moved backwards also counts. Example:
            // with a 5 s timeOut and a start 7 s ago, 7 > 5 gives true. Before any BeginConnection
            // the start is DateTime.MinValue, so the state reads as timed out.
            get { return (this.requestLastTime - DateTime.UtcNow).Duration() > this.timeOut; }
        }

        public void BeginConnection()
        {
            // A failure left from an earlier attempt is dropped, and a still-pending client is
            // closed before a new one replaces it.
            this.asyncResultFailureCause = null;
            
            // disposing the previous async state.
            if (this.asyncResult != null)
            {
                (this.asyncResult.AsyncState as IAsyncTcpClient).Close();
            }

            this.requestLastTime = DateTime.UtcNow;
            IAsyncTcpClient peer = null;
            try
            {
                peer = new AsyncTcpClientMultiFamily(useIPv6: false);
                // The client object travels as the async state, so EndConnection and Dispose can
                // find and close it from asyncResult alone.
                this.asyncResult = peer.BeginConnect(this.Server, 445, callback: null, state: peer);
            }
            catch (Exception exc)
            {
                if (peer != null)
                {
                    peer.Close();
                }
                // A synchronous failure is not thrown here but stored for the next EndConnection
                // to report.
                this.asyncResultFailureCause = exc;
            }
        }

        public bool EndConnection(bool throwPeerErrors)
        {
            // A stored start-up failure takes priority and is consumed once: throwPeerErrors
            // decides whether it is rethrown or turned into false.
            if (this.asyncResultFailureCause != null)
            {
                var localFailureCause = this.asyncResultFailureCause;
                this.asyncResultFailureCause = null;
                if (throwPeerErrors)
                {
                    throw localFailureCause;
                }
                return false;
            }
            // Reached when no attempt was started, or the last one was already ended.
            if (this.asyncResult == null)
            {
                throw new InvalidOperationException();
            }
            
            var asyncState = this.asyncResult.AsyncState as IAsyncTcpClient;
            try
            {
                // True only means the connection was made; the client is closed in finally either
                // way, so nothing stays open.
                asyncState.EndConnect(this.asyncResult);
                return true;
            }
            catch (Exception)
            {
                if (throwPeerErrors)
                {
                    throw;
                }
                return false;
            }
            finally
            {
                if (asyncState != null)
                {
                    asyncState.Close();
                }
                // Clearing asyncResult makes IsCompleted true and makes a second EndConnection
                // throw InvalidOperationException.
                this.asyncResult = null;
            }
        }

        public void Dispose()
        {
            // Closes the client of a pending attempt if there is one; the fields are left as they
            // are.
            var iasyncResult = this.asyncResult;
            IAsyncTcpClient asyncResult = iasyncResult == null ? null : iasyncResult.AsyncState as IAsyncTcpClient;
            if (asyncResult != null)
            {
                asyncResult.Close();
            }
        }
        
        /// <summary>
        /// Static, so one hook applies to every CreateInstance call in the process; passing null to
        /// SetHook restores the default constructor.
        /// </summary>
        private static Func<string, TimeSpan, IServerDiscoveryState> makeInstanceHook;

        public static IServerDiscoveryState CreateInstance(string server, TimeSpan timeOut)
        {
            return makeInstanceHook != null 
                ? makeInstanceHook(server, timeOut) 
                : new ServerDiscoveryState(server, timeOut);
        }

        internal static void SetHook(Func<string, TimeSpan, IServerDiscoveryState> makeInstanceHook)
        {
            ServerDiscoveryState.makeInstanceHook = makeInstanceHook;
        }
    }
}
