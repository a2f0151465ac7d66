/*
 * Quick operation that reports the current status of a long operation, which it finds by the Guid
 * parameter through the MessageHandler; the handler must be assigned before Perform. Any status,
 * Running or Finished, counts as success. Only an unknown id fails, with an
 * ArgumentOutOfRangeException whose message is that id.
 */
using System;
using FSCRLib.Agent.Impl;


namespace FSCRLib.Agent.Operations
{
    internal class QueringOperationStatus : QuickOperation<Guid, OperationStatusType>, IOpManagement
    {
        #region Fields

        MessageHandler messageHandler;

        #endregion Fields

        #region Methods

        public QueringOperationStatus(Guid sessionId)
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
                this.operationResult.ResultStatus = ResultType.Success;
                // Unlike the result query, no Finished check is made; the status is copied as it
                // stands at this moment.
                this.operationResult.ReturnedValueInternal = longOperation.OperationStatus;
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
