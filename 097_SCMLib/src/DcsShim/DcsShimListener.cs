/*
 * Connects a shim process to a listener over .NET Remoting IPC. DcsShimListener is the object
 * published on the server side: PerformAction raises DcsEvent with the shim info and request, and
 * CheckState answers through the callback given at construction. DcsShimListenerClient, a
 * process-wide singleton, gets a proxy to that object at DcsShimListenerServer.Endpoint for every
 * call. It runs each call through Notify, which retries on RemotingException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

namespace SCMLib.DcsShim
{
    public class DcsShimListener : MarshalByRefObject, IDcsShimListener
    {
        private readonly DcsShimCheckStateCallback _callback;
        private DcsShimStartEventHandler _event;

        internal DcsShimListener(DcsShimCheckStateCallback callback)
        {
            this._callback = callback;
        }

        public event DcsShimStartEventHandler DcsEvent
        {
            // Lock-free add: the new handler is combined with the list just read. If
            // CompareExchange finds that another thread changed _event in the meantime, the loop
            // retries, so no concurrent subscription is lost.
            add { DcsShimStartEventHandler original; DcsShimStartEventHandler value2; do { original = this._event; value2 = (DcsShimStartEventHandler)Delegate.Combine((Delegate)original, (Delegate)value);}
                while ((object)System.Threading.Interlocked.CompareExchange<DcsShimStartEventHandler>(ref this._event, value2, original) != (object)original); }
            // The same loop is used for removal; Delegate.Remove returns null once the last
            // handler is gone.
            remove { DcsShimStartEventHandler original; DcsShimStartEventHandler value2; do { original = this._event; value2 = (DcsShimStartEventHandler)Delegate.Remove((Delegate)original, (Delegate)value);}
                while ((object)System.Threading.Interlocked.CompareExchange<DcsShimStartEventHandler>(ref this._event, value2, original) != (object)original); }
        }

        // Object never expires
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never disconnects the marshaled listener for lack of
            // calls, so client proxies stay valid while the server runs.
            return null;
        }

        public void PerformAction(DcsShimInfo info, DcsShimData data)
        {
            // Reading _event once into a local stops an unsubscription on another thread from
            // nulling it between the check and the call. With no subscribers, the request is
            // dropped silently.
            DcsShimStartEventHandler handler = this._event;
            if (handler == null)
            {
                return;
            }

            handler(this, info, data);
        }

        public bool CheckState(DcsShimData data, int shimPid)
        {
            // _callback is invoked as is, so it must have been non-null at construction.
            return this._callback(data, shimPid);
        }

        public delegate bool DcsShimCheckStateCallback(DcsShimData data, int shimPid);

        public delegate void DcsShimStartEventHandler(object sender, DcsShimInfo info, DcsShimData data);
    }

    public class DcsShimListenerClient
    {
        private readonly string _channelName;
        private IpcChannel _channel;
        private static DcsShimListenerClient _instance;

        static DcsShimListenerClient()
        {
            Instance = new DcsShimListenerClient();
        }

        public static DcsShimListenerClient Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        public void UnRegisterClientChannel()
        {
            if (this._channel == null)
            {
                return;
            }

            ChannelServices.UnregisterChannel(this._channel);
        }

        public void NotifyShimListener(DcsShimInfo info, DcsShimData data)
        {
            // Activator.GetObject only builds a proxy, so connection errors surface on the first
            // remote call inside Notify.
            IDcsShimListener listener = (IDcsShimListener)Activator.GetObject(typeof(IDcsShimListener),
                DcsShimListenerServer.Endpoint);

            this.Notify(() => listener.PerformAction(info, data));
        }

        public bool CheckState(DcsShimData data, int shimPid)
        {
            IDcsShimListener listener = (IDcsShimListener)Activator.GetObject(typeof(IDcsShimListener),
                DcsShimListenerServer.Endpoint);

            // The initial true is overwritten by the successful attempt. After three failures the
            // exception propagates instead, so the initial value is never returned on its own.
            bool state = true;
            this.Notify(() => state = listener.CheckState(data, shimPid));

            return state;
        }

        private void Notify(Action notifyAction)
        {
            // Three attempts in total: the first two RemotingExceptions are traced and retried at
            // once, and the third is rethrown with its stack intact. Other exception types pass
            // through on the first attempt.
            int retries = 3;
            while (true)
            {
                try
                {
                    notifyAction();

                    // Success
                    break;
                }
                catch (RemotingException)
                {
                    --retries;
                    if (retries == 0)
                        throw;

                    Tracer.TraceFormatInfo($"An exception of type RemotingException is raised on a {3-retries} attempt of notifying of Action Item shim. While a new channel is registered, the notification request will be sent again.");

                    continue;
                }
            }
        }

        private void RegisterClientChannel()
        {
            // Create the channel.

            // Create the serialization filter
            BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
            serverProv.TypeFilterLevel = TypeFilterLevel.Low;

            // Register the channel with ChannelServices.
            this._channel = new IpcChannel(new System.Collections.Hashtable
            {
                {"name", ".ellavan_dcs_shim"},
                {"portName", this._channelName}
            },
                new BinaryClientFormatterSinkProvider(), serverProv);
            ChannelServices.RegisterChannel(this._channel, true);
        }
    }
}
