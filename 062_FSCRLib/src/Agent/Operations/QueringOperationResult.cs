/*
 * Quick operation that fetches the result of another, long-running operation whose id is the
 * parameter. It looks that operation up through the MessageHandler, which must be set first. It
 * succeeds only if the target exists and reports Finished, and the returned value is then the
 * target's own result object. Unknown ids and unfinished operations both give Failure with an
 * exception that names the id.
 */
using System;
using FSCRLib.Agent.Impl;


namespace FSCRLib.Agent.Operations
{
    internal class QueringOperationResult : QuickOperation<Guid, OperationResult>, IOpManagement
    {
        #region Fields

        MessageHandler messageHandler;

        #endregion Fields

        #region Methods

        public QueringOperationResult(Guid sessionId)
            : base(sessionId)
        {
        }

        #endregion Methods

        #region Properties

        public MessageHandler MessageHandler
        {
            get { return this.messageHandler; }
            set { this.messageHandler = value; }
        }

        #endregion Properties

        #region Abstract Code

        protected override void PerformInternal(Guid param)
        {
            Guid operationId = param;                               
            ILongOperation longOperation = messageHandler.SearchLongOperationByGuid(operationId);
            if (longOperation != null)
            {
                // The Finished check comes first because a SimpleLongOperation's result getter
                // throws while it is running; without the check the read would fail and fall into
                // the base Perform's generic catch.
                if (longOperation.OperationStatus != OperationStatusType.Finished)
                {
                    this.operationResult.ResultStatus = ResultType.Failure;
                    this.operationResult.ResultException = new AgentOperationException(new InvalidOperationException(String.Format(Properties.Resources.OperationResultCanNotBeAcquiredBecauseOperationIsn_tFinished, operationId)));
                }
                else
                {
                    this.operationResult.ResultStatus = ResultType.Success;
                    this.operationResult.ReturnedValueInternal = longOperation.OperationResult;
                }
            }
            else
            {
                this.operationResult.ResultStatus = ResultType.Failure;
                this.operationResult.ResultException = new AgentOperationException(new ArgumentOutOfRangeException(Properties.Resources.Operation, operationId.ToString()));
            }
        }

        #endregion Abstract Code
    }
}
