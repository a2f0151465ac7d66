/*
 * Defines the agent's operation types. Each operation gets a new random id and keeps the session
 * id it was created with. Perform decodes a base64 JSON payload into the typed parameter and then
 * calls PerformInternal. Results go into an OperationResult<TResult>, whose Status records success
 * or failure. An exception thrown while decoding or running is caught and recorded as a Failure
 * status with the exception text. NoOperation is the trivial case: it takes no parameter and sets
 * Success.
 */
using System;

namespace SCMLib.Agent.Operations
{
	[ApprovedSecureOperation]
	internal class NoOperation : QuickOperation<NotRequired, NotRequired> {
		public NoOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override void PerformInternal(NotRequired a) {
            operationResult.Status.Result = ResultType.Success;
        }
	}

	abstract class Operation :IOperation {
		Guid sessionId;
		Guid operationId;

		protected Operation(Guid sessionId) {
			// A new Guid per instance keeps two operations in the same session distinguishable.
			this.OperationId = Guid.NewGuid();
			this.SessionId = sessionId;
		}

		public Guid SessionId {
			get { return sessionId; }
			protected set { sessionId = value; }
		}

		public Guid OperationId {
			get { return operationId; }
			protected set { operationId = value; }
		}

		public abstract Type ReturnedValueType { get; }

		public abstract OperationResult OperationResult { get; }

		public abstract void Perform(string returnValueDescription);
	}

	[Serializable]
	public abstract class OperationResult {
		OperationStatus operationStatus = new OperationStatus();

		protected OperationResult(){}

		public OperationStatus Status {
			get { return operationStatus; }
			set { operationStatus = value; }
		}

		public abstract object ReturnedValue { get; }
	}

	[Serializable]
	public class OperationResult<TResult> : OperationResult {
		TResult returnedValue;

		public TResult TypedReturnValue {
			get { return returnedValue; }
			set { returnedValue = value; }
		}

		public override object ReturnedValue { get { return TypedReturnValue; } }
	}

	public abstract class OperationThreadBase<TResult> : ThreadWrapper {
		OperationResult<TResult> operationResult;
		public OperationResult<TResult> OperationResult { get { return operationResult; } protected set { operationResult = value; } }
	}

	abstract class Operation<TParam, TResult> : Operation {

		TParam param;
		protected Operation(Guid sessionId) : base(sessionId) { }
		public TParam Param { get { return param; } protected set { param = value; } }
		public override Type ReturnedValueType { get { return typeof(TResult); } }
		public override OperationResult OperationResult { get { return OperationResultInternal; } }
		protected abstract OperationResult<TResult> OperationResultInternal { get; }
        /// <summary>
        /// Each operation instance owns this result object from construction; QuickOperation
        /// returns this same object as its result.
        /// </summary>
        protected OperationResult<TResult> operationResult = new OperationResult<TResult>();

		public sealed override void Perform(string payload) {
			try
			{
				// When TParam is NotRequired, the payload is never parsed and PerformInternal
				// receives default(TParam).
				if (typeof(TParam).Equals(typeof(NotRequired)))
					this.PerformInternal(default(TParam));
				else
					this.PerformInternal(PayloadSerializer.FromBinaryJson<TParam>(payload));
			}
			catch(Exception exc)
			{
				operationResult.Status.Result = ResultType.Failure;
				// ToString() keeps the exception's type, message and stack trace as plain text in
				// the status.
				operationResult.Status.ResultException = exc.ToString();
			}
		}

		protected abstract void PerformInternal(TParam p);
	}
}
