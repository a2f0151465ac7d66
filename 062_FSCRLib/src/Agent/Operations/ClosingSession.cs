/*
 * Closes an agent session by asking the assigned MessageHandler for the session whose id equals
 * this operation's SessionId and disposing it. When no session matches, it reports Failure with an
 * ArgumentOutOfRangeException that names the id.
 */
using System;
using Ellavan;
using FSCRLib.Agent.Impl;
using FSCRLib.Agent.Impl2;

namespace FSCRLib.Agent.Operations
{
    internal sealed class ClosingSession : QuickOperation<NotRequired, NotRequired>, IOpManagement
    {
        private MessageHandler messageHandler;

        public MessageHandler MessageHandler
        {
            get
            {
                return messageHandler;
            }
            set
            {
                messageHandler = value;
            }
        }

        /// <summary>
        /// MessageHandler must be assigned before this runs; the success path sets no ResultStatus
        /// here.
        /// </summary>
        protected override void PerformInternal(NotRequired param)
        {
            AgentSession session = messageHandler.SearchSessionByGuid(SessionId);
            
            if (session == null)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultException = new AgentOperationException(new ArgumentOutOfRangeException(ImplConstants.SessionId, SessionId.ToString()));
                return;
            }

            session.Dispose();
        }
    }
}
