/*
 * Abstract base for the operation that ends the caller's own session. It looks up the session by
 * its own SessionId through MessageHandler and disposes it, or reports Failure when no session
 * matches. Subclasses can override the closing step, as the named-pipe version does with
 * Disconnect.
 */
using System;
using SCMLib.Agent;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Being abstract and without ApprovedSecureOperation, it can only be created through an
    /// approved subclass.
    /// </summary>
    abstract class ClosingSession<T> : QuickOperation<NotRequired, NotRequired>, IOpManagement<T> where T : Session
    {
        protected ClosingSession(Guid sessionId) : base(sessionId)
        {
        }

        public IOpManager<T> MessageHandler
        {
            get
            {
                return mMessageHandler;
            }
            set
            {
                this.mMessageHandler = value;
            }
        }

        protected override void PerformInternal(NotRequired aParam)
        {
            Guid realSessionId = this.SessionId;
            T session = this.MessageHandler.SearchSessionByGuid(this.SessionId);
            if (session == null)
            {
                this.operationResult.Status.Result = ResultType.Failure;
                this.operationResult.Status.ResultException = new ArgumentOutOfRangeException("session not found", realSessionId.ToString()).ToString();
                return;
            }
            // The session is disposed but stays in the manager's list, unlike CloseSessionByGuid,
            // which also removes it.
            session.Dispose();
        }

        private IOpManager<T> mMessageHandler;
    }
}
