using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// An operation a session's peer asked for: it is performed on the request's payload and
    /// answers with its result.
    /// </summary>
    public interface IOperation
    {
        Guid SessionId { get; }
        Guid OperationId { get; }
        Type ReturnedValueType { get; }
        OperationResult OperationResult { get; }
        void Perform(string payload);
    }
}
