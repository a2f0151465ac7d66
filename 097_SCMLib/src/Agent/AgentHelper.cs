/*
 * Client-side driver for agent operations over a session. A quick operation opens the session if
 * needed, sends one message naming the operation type with JSON-serialized parameters, and waits
 * for a single reply. It then turns the reply's status into a deserialized result or an exception.
 * Long operations build on this: a quick call starts the operation and returns its Guid, and its
 * status is polled every five seconds until Finished or the timeout passes. The result is then
 * fetched, or else an abort is sent and TimeoutException raised.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using SCMLib.Agent.Http;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent
{
	internal class AgentHelper<TClientSession, THostSession> where TClientSession : Session where THostSession : Session
	{

		protected TClientSession session;
		/// <summary>
		/// Per-call reply timeout, in seconds, used for Nop and for starting, polling, fetching and
		/// aborting. Only the overall wait of a long operation uses a value given by the caller.
		/// </summary>
		protected uint defaultTimeOut = 50;

		public AgentHelper(TClientSession session)
		{
			this.session = session;
		}

		public AgentHelper(TClientSession session, uint defaultTimeout) : this(session)
		{
			this.defaultTimeOut = defaultTimeout;
		}

		public void Nop()
		{
			PerformQuickOperation<NoOperation,
				NotRequired,
				NotRequired>(null, defaultTimeOut);
		}

        protected virtual void InitSession()
        {
            if (!session.IsOpened)
                session.Open();
        }

		/// <summary>
		/// A null reply from ReceiveMessage becomes AgentOperationException. UnknownSession gets
		/// its own exception type, so callers can tell a lost session from other failures, which
		/// carry the remote exception text.
		/// </summary>
		protected TResult PerformQuickOperation<TOperation, TParam, TResult>(TParam operationParameters, uint timeoutInSec)
		{
            InitSession();

			var commandMessage = new AgentMessage(typeof(TOperation))
			{
				BinaryPayload = PayloadSerializer.ToBinaryJson(operationParameters)
			};

			session.SendMessage(commandMessage);

			var resultMessage = session.ReceiveMessage(timeoutInSec);

			if (resultMessage == null)
				throw new AgentOperationException(string.Format(Properties.Resources.STR_ERR_FAILED_TO_CONNECT_TO_AGENT_FMT, typeof(TOperation), session.SessionId));
            if (resultMessage.OperationStatus.Result == ResultType.UnknownSession)               
				throw new UnknownSessionException(resultMessage.OperationStatus.ResultException);
			if (resultMessage.OperationStatus.Result != ResultType.Success)
				throw new AgentOperationException(resultMessage.OperationStatus.ResultException);

            var operationResult = PayloadSerializer.FromBinaryJson<TResult>(resultMessage.BinaryPayload);
			return operationResult;
		}

		protected OperationResult<TResult> PerformLongOperation<TOperation, TParam, TResult>(TParam operationParameters, uint timeoutInSec) where TOperation : LongOperation<TParam, TResult>
		{
			var opId = StartLongOperation<TOperation, TParam>(operationParameters);
			return WaitForLongOperation<TResult>(opId, timeoutInSec, typeof (TOperation).ToString());
		}

        /// <summary>
        /// InitSession, here and inside PerformQuickOperation, opens the session only if it is not
        /// already open. Failures are traced and rethrown unchanged.
        /// </summary>
        protected Guid StartLongOperation<TOperation,TParam>(TParam operationParameters)
        {
            InitSession();
            try
            {
                return PerformQuickOperation<TOperation, TParam, Guid>(operationParameters, defaultTimeOut);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("StartLongOperation on Agent: {0} failed with exception: {1}", typeof (TOperation), e);
                throw;
            }
        }

		/// <summary>
		/// The deadline counts from entry and is checked after each 5-second sleep. With
		/// timeoutInSec 12, status is queried at about 0, 5 and 10 seconds, and the check at about
		/// 15 ends the loop. Even timeoutInSec 0 gives one status query.
		/// </summary>
		protected OperationResult<TResult> WaitForLongOperation<TResult>(Guid operationId, uint timeoutInSec, string debugOperationInfo)
		{
			var endTimeout = DateTime.UtcNow;
		    do
		    {
		        OperationStatusType statusType;
		        try
		        {
		            statusType = PerformQuickOperation<QueringOperationStatus<THostSession>, Guid, OperationStatusType>(operationId, this.defaultTimeOut);
		        }

		        catch (Exception e)
		        {
		            Tracer.TraceFormatInfo("WaitForLongOperation {0}(debugInfo: {1}) changed status. Exception: {2}", operationId,
		                debugOperationInfo, e);
		            throw;
                }

                if (statusType == OperationStatusType.Finished)
                {
                    try
		            {
		                return PerformQuickOperation<QueringOperationResult<THostSession, OperationResult<TResult>>, Guid, OperationResult<TResult>>(operationId, defaultTimeOut);
                    }
		            catch (Exception e)
		            {
		                Tracer.TraceFormatInfo("WaitForLongOperation {0}(debugInfo: {1}) completed. Exception: {2}",
		                    operationId, debugOperationInfo, e);
		                throw;
		            }
		        }
                Thread.Sleep(TimeSpan.FromSeconds(5));
            }
		    while (DateTime.UtcNow <= endTimeout.AddSeconds(timeoutInSec));
            try
            {
                PerformQuickOperation<AbortingOperation<THostSession>, Guid, object>(operationId, this.defaultTimeOut);
            }
            catch(Exception e)
            {
                Tracer.TraceFormatInfo("WaitForLongOperation {0}(debugInfo: {1}) timed out. Exception: {2}", operationId, debugOperationInfo, e);
            }
            Tracer.TraceFormatInfo("WaitForLongOperation {0} timed out", operationId);
            throw new System.TimeoutException();
		}
	}
}
