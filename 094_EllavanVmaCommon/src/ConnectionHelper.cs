/*
 * Wraps a client built from ServiceDefinition.xml and the given arguments. Connect opens the
 * connection once, keeps the user session and sets the web service timeout. Disconnect closes the
 * connection and swallows any error. Dispose disconnects and drops the client.
 */
using ClientUtils;
using System;
using System.Threading;
using VimApi;

namespace Ellavan.Vma.Common
{
    public sealed class ConnectionHelper : IDisposable
    {
        private bool _connected;
        private ClientBase _clientBase;

        private UserSession _session;

        public ConnectionHelper(string[] args)
        {
            _clientBase = new ClientBase("ServiceDefinition.xml", args);
        }

        public void Connect(int connectionTimeout)
        {
            // Repeat calls do nothing until Disconnect clears the flag.
            if (_connected)
                return;

            _clientBase.clientInfo.InitConnection();
            // The connection is made before the timeout is set, so the timeout, in milliseconds,
            // applies only to later service calls.
            _session = _clientBase.clientInfo.SvcUtil.ClientConnect();
            ((System.Web.Services.Protocols.WebClientProtocol)_clientBase.clientInfo.Connection.Service).Timeout = connectionTimeout;
            _connected = true;
        }

        public UserSession UserSession
        {
            get { return _session; }
        }

        public ServiceConnection Connection
        {
            // Each access builds a new ServiceConnection over the same client info.
            get { return new ServiceConnection(_clientBase.clientInfo); }
        }

        public void Disconnect()
        {
            try
            {
                if (_connected)
                {
                    _clientBase.clientInfo.SvcUtil.ClientDisconnect();
                    _connected = false;
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            Disconnect();
            // After Dispose, Connect or Connection throws NullReferenceException because the
            // client is gone.
            _clientBase = null;
            GC.SuppressFinalize(this);
        }
    }
}
