/*
 * Shares one remote host process among all clients created through it. GetClient starts the host
 * on first use, and each client unsubscribes and is removed when it is disposed. Removing the last
 * client stops the host, and the next GetClient starts a new one. One lock guards both the client
 * list and every start or stop.
 */
using System;
using System.Collections.Generic;
using remotinghost.Internal;

namespace remotinghost
{
    public class RemoteActivatorManager
    {
        public RemoteActivatorManager(HostProcessPlatform platform)
        {
            this.hostManager = new RemoteHostManager(platform);
        }

        public RemoteActivatorClient GetClient()
        {
            return this.AddClient();
        }

        /// <summary>
        /// Starting the host and adding the client happen under the same lock, so a concurrent
        /// last-client removal cannot stop the host in between.
        /// </summary>
        private RemoteActivatorClient AddClient()
        {
            lock (this.activeClientsLock)
            {
                this.StartHostIfNotStarted();

                var client = new RemoteActivatorClient(this.hostManager.HostActivator, this.hostManager.HostProcessHandle);
                this.activeClients.Add(client);
                client.OnDisposed += this.Client_OnDisposedEventHandler;
                return client;
            }
        }

        private void Client_OnDisposedEventHandler(object sender, RemoteActivatorClientEventArgs args)
        {
            this.RemoveClient(args.Client);
        }

        /// <summary>
        /// The Contains check makes a repeated or unknown removal harmless. Unsubscribing here
        /// keeps this manager from holding the client through its event.
        /// </summary>
        private void RemoveClient(RemoteActivatorClient client)
        {
            lock (this.activeClientsLock)
            {
                if (!this.activeClients.Contains(client))
                {
                    return;
                }

                client.OnDisposed -= this.Client_OnDisposedEventHandler;
                this.activeClients.Remove(client);
                
                this.StopHostIfNoClients();
            }
        }

        private void StartHostIfNotStarted()
        {
            if (!this.hostManager.HostIsStarted)
            {
                this.hostManager.StartHost();
            }
        }

        private void StopHostIfNoClients()
        {
            // For example, with two live clients, disposing one leaves a count of 1 and the host
            // keeps running. Disposing the second brings the count to 0 and kills the process.
            if (this.activeClients.Count <= 0)
            {
                this.hostManager.StopHost();
            }
        }

        private readonly RemoteHostManager hostManager;
        private readonly object activeClientsLock = new object();
        private readonly IList<RemoteActivatorClient> activeClients = new List<RemoteActivatorClient>();
    }

    public enum HostProcessPlatform
    {
        x86,
        x64,
    }
}
