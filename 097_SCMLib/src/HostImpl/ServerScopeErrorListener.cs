using System;
using SCMLib.HostImpl;
using SCMLib.ServerSessions;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Server specific implementation to be Agent ready
    /// </summary>
    class ServerScopeErrorListener : ScopeErrorListener
    {
        private readonly Action<StatusComponent, HostImpl.Queue.PlanServer, SCMLib.ConfServer.DataCollection.DataCollectionStatus, bool> statusUpdater;
        private readonly Queue.PlanServer planServer;

        public ServerScopeErrorListener(Action<StatusComponent, HostImpl.Queue.PlanServer, SCMLib.ConfServer.DataCollection.DataCollectionStatus, bool> su, Queue.PlanServer ps, StatusComponent identifier, bool doUpdateStatus)
            : base(identifier, doUpdateStatus)
        {
            this.statusUpdater = su;
            this.planServer = ps;
        }
        /// <summary>
        /// Sends every status update on to the supplied delegate, together with this listener's
        /// plan server.
        /// </summary>
        protected override void UpdateComponentStatus(StatusComponent currentComponent, SCMLib.ConfServer.DataCollection.DataCollectionStatus status, bool immediately)
        {
            statusUpdater(component, this.planServer, status, immediately);
        }
    }
}
