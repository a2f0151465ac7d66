using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// An operation that goes on after Perform returned; its status and result are polled.
    /// </summary>
    abstract class LongOperation<TParam, TResult> : Operation<TParam, TResult>, ILongOperation
    {
        protected LongOperation(Guid sessionId) : base(sessionId)
        {
        }

        public abstract void Abort();

        public abstract OperationStatusType OperationStatus { get; }
    }
}
