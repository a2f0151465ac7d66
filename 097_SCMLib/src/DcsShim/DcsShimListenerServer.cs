using System;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

namespace SCMLib.DcsShim
{
    class DcsShimListenerServer
    {
        public const string UriPort = "LorveraWsaSvcHostIpcServer";

        public const string ObjectUri = "dcsShimListener";

        public static string Endpoint
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "ipc://{0}/{1}", UriPort,
                    ObjectUri);
            }
        }

        private DcsShimListener _listener =  null;
        private IpcChannel _channel = null;

        public void StartListening(DcsShimListener listener)
        {
            this.RegisterServerChannel();
            this.RegisterCallback(listener);
        }

        public void StopListening()
        {
            this.UnRegisterCallback();

            // StopListening before StartListening skips the channel step, so only the callback
            // check runs.
            if (_channel != null)
            {
                // Unregister the channel.
                ChannelServices.UnregisterChannel(this._channel);
            }
        }
        
        private void RegisterCallback(DcsShimListener callback)
        {
            // Disconnects any listener marshaled earlier, so only the new one answers at
            // ObjectUri.
            this.UnRegisterCallback();

            RemotingServices.Marshal(callback, ObjectUri, typeof(DcsShimListener));
            this._listener = callback;
        }

        private void RegisterServerChannel()
        {
            // Create the channel.

            // Create the serialization filter
            BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
            // The Low filter level limits what the binary formatter will deserialize from incoming
            // calls to the basic remoting types.
            serverProv.TypeFilterLevel = TypeFilterLevel.Low;

            // Register the channel with ChannelServices.
            this._channel = new IpcChannel(new System.Collections.Hashtable
            {
                {"name", ".ellavan_dcs_shim_svc"},
                {"portName", UriPort}
            },
                new BinaryClientFormatterSinkProvider(), serverProv);
            // Passing true turns on channel security for IPC.
            ChannelServices.RegisterChannel(this._channel, true);
        }

        private void UnRegisterCallback()
        {
            if (this._listener != null)
            {
                Boolean removed = RemotingServices.Disconnect(this._listener);
            }
        }
    }
}
