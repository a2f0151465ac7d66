/*
 * Rotates the sessions of the storage given by its Guid and returns the sessions that the storage
 * manager hands back as an array. Success, or failure with the wrapped exception, is recorded in
 * the operation result.
 */
using System;
using System.Collections.Generic;

namespace FSCRLib.Agent.Operations
{
    internal class StorageMetadata : QuickOperation<Guid, ServerSessions.Version2.ServerSession[]>
    {
        protected override void PerformInternal(Guid storageId)
        {
            try
            {
                // The returned sequence is enumerated into a list and then into a new array, so
                // the result does not hold on to the manager's own collection.
                operationResult.ReturnedValueInternal =
                    new List<ServerSessions.Version2.ServerSession>(AgentConfigurator.StorageManager.RotateSession(storageId)).ToArray();
                operationResult.ResultStatus = ResultType.Success;
            }
            catch (Exception e)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultException = new AgentOperationException(e);
            }
        }
    }
}
