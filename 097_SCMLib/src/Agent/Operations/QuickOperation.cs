/*
 * Base for operations that complete inside PerformInternal; it exposes the operation's own result
 * object directly as its result.
 */
using System;

namespace SCMLib.Agent.Operations
{
	abstract class QuickOperation<TParam, TResult> : Operation<TParam, TResult>
	{
		protected QuickOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override OperationResult<TResult> OperationResultInternal { get { return operationResult; } }
	}
}
