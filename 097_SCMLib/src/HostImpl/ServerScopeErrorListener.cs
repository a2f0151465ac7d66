/*
 * Scope error listener for one plan server that hands component status changes to a supplied
 * delegate together with that server, rather than updating status itself.
 */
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
        private readonly Action<StatusComponent, HostImpl.Queue.PlanServer, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State, bool> statusUpdater;
        private readonly Queue.PlanServer planServer;

        public ServerScopeErrorListener(Action<StatusComponent, HostImpl.Queue.PlanServer, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State, bool> su, Queue.PlanServer ps, StatusComponent identifier, bool doUpdateStatus)
            : base(identifier, doUpdateStatus)
        {
            this.statusUpdater = su;
            this.planServer = ps;
        }
        /// <summary>
        /// Called by the base listener; it passes component, the stored plan server, the new state
        /// and the immediacy flag to the delegate given at construction.
        /// </summary>
        protected override void UpdateComponentStatus(StatusComponent currentComponent, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State status, bool immediately)
        {
            statusUpdater(component, this.planServer, status, immediately);
        }
    }
}
