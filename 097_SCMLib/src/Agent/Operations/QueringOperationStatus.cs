/*
 * Reports the current OperationStatusType of a long operation found by Guid through
 * MessageHandler. If no operation has that id, it fails with an ArgumentOutOfRangeException text.
 */
using System;

namespace SCMLib.Agent.Operations
{

	[ApprovedSecureOperation]
	class QueringOperationStatus<T> : QuickOperation<Guid, OperationStatusType>, IOpManagement<T> where T : Session
	{
		public QueringOperationStatus(Guid sessionId) : base(sessionId)
		{
		}

		IOpManager<T> messageHandler;
		public IOpManager<T> MessageHandler { get { return messageHandler; } set { messageHandler = value; } }

		protected override void PerformInternal(Guid longOperationId)
		{
			var searchedOp = MessageHandler.SearchLongOperationByGuid(longOperationId);

			if (searchedOp != null)
			{
				operationResult.Status.Result = ResultType.Success;
				// Unlike the result query, either Running or Finished counts as Success here.
				operationResult.TypedReturnValue = searchedOp.OperationStatus;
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
