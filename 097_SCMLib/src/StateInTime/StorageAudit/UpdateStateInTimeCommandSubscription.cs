/*
 * Watches configuration-server triggers and raises CommandRaisedEvent with the audited system id,
 * but only when the trigger names this system's update-state-in-time command node and that node
 * can be read back from the server.
 */
using System;
using Ellavan.AuditCore;
using SCMLib.StateInTime.StorageAuditConfiguration;

namespace SCMLib.StateInTime.StorageAudit
{
    internal class UpdateStateInTimeCommandSubscription : ConfigServerSubscriptionCore
    {
        private readonly IConfigServer configServer;
        private readonly string auditedSystemId;

        public UpdateStateInTimeCommandSubscription(IConfigServer configServer, string auditedSystemId) 
            : base(StateInTimeConfigStorePaths.UpdateSITCommandNodeName)
        {
            this.configServer = configServer;
            this.auditedSystemId = auditedSystemId;
        }

        public event Action<string> CommandRaisedEvent;

        protected override void OnTrigger(string eventArgs)
        {
            // The retrieved node is discarded here; the check only decides whether the event
            // fires.
            if (!IsUpdateSitCommandNodePath(eventArgs, out _))
            {
                return;
            }

            RaiseEvent();
        }

        private bool IsUpdateSitCommandNodePath(string trigger, out IACNode commandNode)
        {
            commandNode = null;
            // The path comparison ignores case, and && short-circuits, so the server is queried
            // only for a matching path; a null retrieval counts as no command.
            return SitNodePathAccessor.UpdateSitCommandNodePath(auditedSystemId).Equals(trigger, StringComparison.OrdinalIgnoreCase) &&
                (commandNode = RetrieveSitCommand()) != null;
        }

        private IACNode RetrieveSitCommand()
        {
            return configServer.RetrieveByPath(SitNodePathAccessor.UpdateSitCommandNodePath(auditedSystemId));
        }

        private void RaiseEvent()
        {
            CommandRaisedEvent?.Invoke(auditedSystemId);
        }
    }
}
