/*
 * Untyped operation result: it records which operation produced it and keeps a status and an
 * exception in a CommandStatus object, which ResultStatus and ResultException read and write
 * through. CheckResult lets a caller turn a stored failure back into a thrown exception.
 */
using System;
using System.Xml.Serialization;


namespace FSCRLib.Agent.Operations
{
    [Serializable()]
    public abstract class OperationResult : IOperationResult
    {
        #region Fields

        Guid operationId;
        CommandStatus status = new CommandStatus();

        #endregion Fields

        #region Methods


        internal OperationResult()
        {
        }

        protected OperationResult(Guid operationId)
        {
            this.operationId = operationId;
        }

        #endregion Methods

        #region Properties

        public Guid OperationId
        {
            get { return this.operationId; }
        }

        public ResultType ResultStatus
        {
            get { return this.status.Result; }
            set { this.status.Result = value; }
        }

        public AgentOperationException ResultException
        {
            get { return this.status.ResultException; }
            set { this.status.ResultException = value; }
        }

        #region Abstract Code
        public abstract object ReturnedValue { get; }
        #endregion Abstract Code

        /// <summary>
        /// Only Failure throws; any other status returns quietly, whatever ResultException holds.
        /// </summary>
        public void CheckResult()
        {
            if (ResultStatus == ResultType.Failure)
                throw ResultException;
        }

        #endregion Properties
    }
}
