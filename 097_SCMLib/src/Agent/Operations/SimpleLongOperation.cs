/*
 * Runs a long operation on a background thread. PerformInternal stores the parameter, gets a
 * thread object from the subclass through GetImpl and starts it. Abort, OperationStatus and
 * OperationResult all read that thread, so Perform must have run first.
 */
using System;

namespace SCMLib.Agent.Operations
{
	abstract class SimpleLongOperation<TParam, TResult> : LongOperation<TParam, TResult>
	{
		protected SimpleLongOperation(Guid sessionId) : base(sessionId)
		{
		}


		protected OperationThreadBase<TResult> thread;
		protected abstract OperationThreadBase<TResult> GetImpl();

		protected override void PerformInternal(TParam param)
		{
			// Param is set before GetImpl so the thread can read it through the operation it
			// holds.
			Param = param;
			thread = GetImpl();
			thread.Start();
		}

		public override void Abort()
		{
			thread.Abort();
		}

		public override OperationStatusType OperationStatus
		{
			get
			{
				// A thread that is not yet started still counts as Running, so a freshly created
				// operation never reports Finished early.
				if (thread.IsUnstarted || thread.IsAlive)
					return OperationStatusType.Running;
				else
					return OperationStatusType.Finished;
			}
		}

		protected override OperationResult<TResult> OperationResultInternal
		{
            get
            {
			// While the thread is alive this throws; once it has ended, the thread's own result
			// object is returned, not the inherited operationResult field.
			if (OperationStatus == OperationStatusType.Finished)
                return thread.OperationResult;
            else
                throw new InvalidOperationException("Cannot get OperationResult from unfinished long operation.");
			}
		}

		protected abstract class OperationThread<TOperation> : OperationThreadBase<TResult> where TOperation : Operation<TParam, TResult>
		{
			protected TOperation operation;

			public OperationThread(TOperation operation)
			{
				this.operation = operation;
				// Each thread gets its own fresh result object for its subclass to fill in.
				OperationResult = new OperationResult<TResult>();
			}
		}
	}
}
