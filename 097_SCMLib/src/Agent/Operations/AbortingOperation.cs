/*
 * Quick operation that takes a long operation's id, finds it through the manager set as
 * MessageHandler, and calls Abort on it. It reports Success if the operation is found, otherwise
 * Failure with an ArgumentOutOfRangeException text naming the id.
 */
using System;
using SCMLib.Agent;


namespace SCMLib.Agent.Operations
{
    [ApprovedSecureOperation]
    class AbortingOperation<T> : QuickOperation<Guid, NotRequired>, IOpManagement<T> where T : Session
    {
        public AbortingOperation(Guid sessionId) : base(sessionId)
        {
        }

        public IOpManager<T> MessageHandler
        {
            get
            {
                return this.mMessageHandler;
            }
            set
            {
                this.mMessageHandler = value;
            }
        }

        protected override void PerformInternal(Guid guid)
        {
            Guid guid2 = guid;
            // The search covers every long operation the manager started, not only those of this
            // session, and the aborted operation stays in the manager's list.
            ILongOperation longOperation = this.MessageHandler.SearchLongOperationByGuid(guid2);
            if (longOperation != null)
            {
                longOperation.Abort();
                this.operationResult.Status.Result = ResultType.Success;
                return;
            }
            this.operationResult.Status.Result = ResultType.Failure;
            this.operationResult.Status.ResultException = new ArgumentOutOfRangeException("long operation not found", guid2.ToString()).ToString();
        }

        private IOpManager<T> mMessageHandler;
    }
}
