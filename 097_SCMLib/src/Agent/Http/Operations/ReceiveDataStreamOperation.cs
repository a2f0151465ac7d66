using System;
using SCMLib.Agent.Operations;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    /// <summary>
    /// An operation that hands the agent a range of a data stream the host keeps for it, as
    /// SendDataStreamOperation takes one from it.
    /// </summary>
    abstract class ReceiveDataStreamOperation<T, TResult> : QuickOperation<T, TResult>
        where T : ReceiveDataRequest
    {
        protected ReceiveDataStreamOperation(Guid sessionId) : base(sessionId)
        {
        }

    }
}
