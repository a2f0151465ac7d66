/*
 * Answers a query for the result of a long operation whose Guid is the parameter, looking it up
 * through MessageHandler. It fails when the id is unknown or the operation is not Finished.
 * Otherwise it returns that operation's result, cast to TOperationResult.
 */
using System;

namespace SCMLib.Agent.Operations
{
	[ApprovedSecureOperation]
	class QueringOperationResult<TSession,TOperationResult> : QuickOperation<Guid, TOperationResult>, IOpManagement<TSession> where TSession : Session where TOperationResult : OperationResult
	{
		public QueringOperationResult(Guid sessionId) : base(sessionId)
		{
		}

		IOpManager<TSession> messageHandler;
		public IOpManager<TSession> MessageHandler { get { return messageHandler; } set { messageHandler = value; } }

		protected override void PerformInternal(Guid longOperationId)
		{
			// MessageHandler is not set by the constructor and must be assigned before Perform
			// runs.
			var searchedOp = MessageHandler.SearchLongOperationByGuid(longOperationId);

			if (searchedOp != null)
			{
				// The Finished check comes first because reading OperationResult from an
				// unfinished SimpleLongOperation throws InvalidOperationException.
				if (searchedOp.OperationStatus != OperationStatusType.Finished)
				{
					operationResult.Status.Result = ResultType.Failure;
					operationResult.Status.ResultException = new InvalidOperationException(
						string.Format("Cannot query operation result. Operation with ID {0} has not been finished yet.", longOperationId)
					).ToString();
				}
				else
				{
					operationResult.Status.Result = ResultType.Success;
					// A TOperationResult that does not match the stored result throws
					// InvalidCastException, which Perform records as Failure.
					operationResult.TypedReturnValue = (TOperationResult)(object)searchedOp.OperationResult;
				}
			}
			else 
			{
				operationResult.Status.Result = ResultType.Failure;
				operationResult.Status.ResultException = new ArgumentOutOfRangeException(
					"longOperationId", longOperationId.ToString()
				).ToString();
			}
		}
	}
}
