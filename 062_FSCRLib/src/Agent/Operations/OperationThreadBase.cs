/*
 * Thread wrapper that owns the typed result of a long operation; the protected setter lets the
 * concrete thread create that result, and the owning operation reads it once the thread has ended.
 */
using FSCRLib.Impl;


namespace FSCRLib.Agent.Operations
{
    public abstract class OperationThreadBase<TResult> : ThreadWrapper
    {
        #region Fields

        private OperationResult<TResult> operationResult;

        #endregion Fields

        #region Properties

        public OperationResult<TResult> OperationResult
        {
            get { return this.operationResult; }
            protected set { this.operationResult = value; }
        }

        #endregion Properties
    }
}
