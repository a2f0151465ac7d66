/*
 * Contract for starting and stopping data collection for a managed object and audited system pair.
 * It reads back the command and status and raises events on status changes or response timeouts.
 */
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IDataCollectionService : IDisposable
    {
        void Subscribe(ChangeReporterConfiguration configuration);

		void Start(Guid managedObject, Guid auditedSystem);
		void Stop(Guid managedObject, Guid auditedSystem);

        /// <summary>
        /// Both Try methods use the same id pair as Start and Stop.
        /// </summary>
        bool TryGetStatus(Guid managedObject, Guid auditedSystem, out DataCollectionStatus status);
        bool TryGetCommand(Guid managedObject, Guid auditedSystem, out DataCollectionCommand command);

        void UpdateReferences(IEnumerable<Guid> managedObjects);

        event EventHandler<DataCollectionStatusEventArgs> StatusChanged;
        event EventHandler<DataCollectionStatusEventArgs> StatusResponseTimeout;
    }
}
