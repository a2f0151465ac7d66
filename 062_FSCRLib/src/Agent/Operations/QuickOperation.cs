/*
 * Base for operations that finish inside Perform. The result they report is the object their
 * constructor created and PerformInternal filled, so it can be read as soon as Perform returns,
 * and the value kind is always XmlSerializable.
 */
using System;

namespace FSCRLib.Agent.Operations
{
    internal abstract class QuickOperation<TParam, TResult> : Operation<TParam, TResult>
    {
        #region Methods

        protected QuickOperation(Guid sessionId)
            : base(sessionId)
        {
        }

        #endregion Methods

        #region Properties

        protected override OperationResult<TResult> OperationResultInternal
        {
            get { return this.operationResult; }
        }
        #endregion Properties

        #region Abstract Code

        public override ReturnedValueType ReturnedValueType
        {
            get { return ReturnedValueType.XmlSerializable; }
        }

        #endregion Abstract Code
    }
}
