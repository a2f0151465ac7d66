/*
 * Binds a parameter type and a result type to the untyped Perform entry point of the operation
 * hierarchy. Perform casts its argument and passes it to the subclass's PerformInternal. Any
 * exception, including a failed cast, becomes a Failure status on the operationResult field
 * created in the constructor. Subclasses choose which result object callers see through
 * OperationResultInternal.
 */
using System;
using FSCRLib.Agent;

namespace FSCRLib.Agent.Operations
{
    internal abstract class Operation<TParam, TResult> : Operation
    {
        #region Fields

        protected TParam param;
        protected OperationResult<TResult> operationResult;

        #endregion Fields

        #region Methods

        protected Operation(Guid sessionId)
            : base(sessionId)
        {
            this.operationResult = new OperationResult<TResult>(this.operationId);
        }

        protected abstract void PerformInternal(TParam param);

        #endregion Methods

        #region Properties

        public TParam Param
        {
            get { return this.param; }
        }

        protected abstract OperationResult<TResult> OperationResultInternal
        {
            get;
        }


        public override OperationResult OperationResult
        {
            get { return this.OperationResultInternal; }
        }

        #endregion Properties

        #region Abstract Code

        public override void Perform(object param)
        {
            try
            {
                PerformInternal((TParam)param);
            }
            catch (Exception ex)
            {
                // For example, passing a string where TParam is Guid raises InvalidCastException;
                // it is recorded here as Failure, not rethrown.
                this.operationResult.ResultStatus = ResultType.Failure;
                this.operationResult.ResultException = new AgentOperationException(ex);
            }
        }

        #endregion Abstract Code
    }
}
