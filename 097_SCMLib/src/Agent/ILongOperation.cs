using System;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent
{
    /// <summary>
    /// An operation that runs on after its request was answered; the peer polls its status and result
    /// by its id, or aborts it.
    /// </summary>
    public interface ILongOperation
    {
        Guid OperationId { get; }
        OperationStatusType OperationStatus { get; }
        OperationResult OperationResult { get; }
        void Abort();
    }
}
