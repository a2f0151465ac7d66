/*
 * Tracks the live sessions of one session type and the long operations already started, and turns
 * each incoming AgentMessage into an operation and a reply. ProcessMessage builds the operation by
 * type name through AgentOperationsValidator and gives management operations a reference back to
 * this manager. It then either starts a long operation and replies with its id, or runs a quick
 * operation and replies with its status and serialized return value. The session methods lock
 * agentSessionList; the long-operation list los is used without a lock.
 */
using System;
using System.Collections.Generic;
using SCMLib.Agent;
using System.Xml.Serialization;
using SCMLib.Agent.Operations;
using SCMLib.Agent.Http;

namespace SCMLib.Agent
{
	/// <summary>
	/// The Session constraint provides SessionId and Dispose, and makes T a reference type, so
	/// lookups can return null.
	/// </summary>
	class OpManagerBase<T> : IDisposable, IOpManager<T> where T : Session
	{
        /// <summary>
        /// AsReadOnly wraps the live list rather than copying it, so callers cannot add or remove
        /// items but do see later changes.
        /// </summary>
        public IEnumerable<T> AgentSessionList
        {
            get
            {
                lock (this.agentSessionList)
                {
                    return this.agentSessionList.AsReadOnly();
                }
            }

        }
        public void AddSession(T aSession)
        {
            lock (this.agentSessionList)
            {
                this.agentSessionList.Add(aSession);
            }
        }

        /// <summary>
        /// Returns false if the session was not listed; only the first matching entry is removed.
        /// </summary>
        public bool RemoveSession(T aSession)
        {
            lock (this.agentSessionList)
            {
                return this.agentSessionList.Remove(aSession);
            }
        }
        /// <summary>
        /// Lookup, dispose and removal run under one lock. The nested lock in SearchSessionByGuid
        /// is allowed because C# locks are reentrant on the same thread. An unknown id returns
        /// false and changes nothing.
        /// </summary>
        public virtual bool CloseSessionByGuid(Guid sessionId)
        {
            lock (this.agentSessionList)
            {
                T session = this.SearchSessionByGuid(sessionId);
                if (session == null)
                {
                    return false;
                }
                session.Dispose();
                this.agentSessionList.Remove(session);
                return true;
            }
        }

        /// <summary>
        /// Linear scan that returns the first session with this id, or null.
        /// </summary>
        public virtual T SearchSessionByGuid(Guid sessionId)
        {
            lock (this.agentSessionList)
            {
                foreach (T i in this.agentSessionList)
                {
                    if (i.SessionId == sessionId)
                        return i;
                }
                return null;
            }
        }

        public virtual void RemoveLongOperation(ILongOperation aOperation)
        {
            this.los.Remove(aOperation);
        }

        /// <summary>
        /// Linear scan of started long operations across all sessions, returning null for an
        /// unknown id; AbortingOperation depends on it.
        /// </summary>
        public virtual ILongOperation SearchLongOperationByGuid(Guid operationId)
        {
            foreach (ILongOperation op in this.los)
            {
                if (op.OperationId == operationId)
                    return op;
            }
            return null;
        }


        internal virtual AgentMessage ProcessMessage(T session, AgentMessage message)
		{
            AgentMessage agentMessage;
            Tracer.TraceFormatInfo(Tracer.Level.Level50, "OpManagerBase.ProcessMessage: sessionId: {0}", new object[]
			{
				session.SessionId
			});
			// A null message gets a reply typed as InvalidOperation with Failure and a
			// NullReferenceException text; no operation is created.
			if (message == null)
			{
                agentMessage = new AgentMessage(typeof(InvalidOperation));
                System.NullReferenceException argEx = new NullReferenceException("message");
                agentMessage.OperationStatus = new OperationStatus(ResultType.Failure, argEx.ToString());
                return agentMessage;
			}
            Operation operation;
			try
			{
				// CreateOperation throws for unknown or unapproved type names. The catch below
				// turns that into a Failure reply typed as InvalidOperation instead of letting it
				// propagate.
				operation = this.CreateOperation(message.OperationTypeString, session.SessionId);
				agentMessage = new AgentMessage(operation.GetType())
				{
				};
				Tracer.TraceFormatInfo("Message sessionId {0} Guid {1} type {2}", new object[]
				{
					operation.SessionId,
					operation.OperationId,
					operation.GetType()
				});
			}
            catch (Exception faultEx)
			{
				agentMessage = new AgentMessage(typeof(InvalidOperation))
				{
				};
				Tracer.TraceFormatInfo("Received invalid message, error {0}", new object[]
				{
					faultEx
				});
				ArgumentException argEx = new ArgumentException("Cannot create operation object" + message.OperationTypeString, faultEx);
				agentMessage.OperationStatus = new OperationStatus(ResultType.Failure, argEx.ToString());
				return agentMessage;
			}
			// ClosingSession and AbortingOperation need the manager to find sessions or long
			// operations, so it must be set before Perform runs.
			if (operation is IOpManagement<T>)
			{
				((IOpManagement<T>)((object)operation)).MessageHandler = this;
			}
			if (operation is ILongOperation)
			{
				Tracer.TraceFormatInfo(Tracer.Level.Level50, "OpManagerBase.ProcessMessage: is ILongOperation: operationId: {0}", new object[]
				{
					operation.OperationId
				});
				try
				{
					Tracer.TraceFormatInfo(Tracer.Level.Level50, "OpManagerBase.ProcessMessage: Calling Opertaion Perform: operationId: {0}", new object[]
					{
						operation.OperationId
					});
					// The operation is added to los only if Perform did not throw. The reply then
					// carries its id as binary JSON, which a later AbortingOperation can name.
					operation.Perform(message.BinaryPayload);
					this.los.Add((ILongOperation)((object)operation));
				}
				catch (Exception faultEx)
				{
					agentMessage = new AgentMessage(typeof(InvalidOperation));
					Tracer.TraceFormatInfo("Error performing operation {0}, guid {1} error {2}", new object[]
					{
						operation.SessionId,
						operation.OperationId,
						faultEx
					});
					Exception argEx = new Exception("Cannot perform operation " + message.OperationTypeString, faultEx);
					agentMessage.OperationStatus = new OperationStatus(ResultType.Failure, argEx.ToString());
					return agentMessage;
				}
				agentMessage.OperationStatus = new OperationStatus(ResultType.Success);
				agentMessage.BinaryPayload = PayloadSerializer.ToBinaryJson<Guid>(operation.OperationId);
			}
			else
			{
				Tracer.TraceFormatInfo(Tracer.Level.Level50, "OpManagerBase.ProcessMessage: is IQuickOperation: operationId: {0}", new object[]
				{
					operation.OperationId
				});
				// Exceptions from a quick operation's Perform are not caught in this method. Its
				// status and return value, serialized by ReturnedValueType, are copied into the
				// reply.
				operation.Perform(message.BinaryPayload);
				agentMessage.OperationStatus = operation.OperationResult.Status;
				agentMessage.BinaryPayload = PayloadSerializer.ToBinaryJson(operation.OperationResult.ReturnedValue, operation.ReturnedValueType);
				Tracer.TraceFormatInfo(Tracer.Level.Level50, "OpManagerBase.ProcessMessage: Quick Operation completed: operationId: {0}", new object[]
				{
					operation.OperationId
				});
			}
			// The filter can return null, in which case no reply message exists for the caller to
			// send.
			return FilterResponse(agentMessage, session, operation);
		}

		protected virtual Operation CreateOperation(string type, Guid aSessionGuid)
		{
			return AgentOperationsValidator.CreateOperation(type, aSessionGuid);
		}

		protected virtual AgentMessage FilterResponse(AgentMessage aMessage, T aSession, object aOperation)
		{
			// Only a ClosingSession whose session type equals this manager's T matches; for it the
			// reply is dropped by returning null.
			if (aOperation is Operations.ClosingSession<T>)
			{
				return null;
			}
			return aMessage;
		}

		private bool mDisposed;
		protected List<T> agentSessionList = new List<T>();
		/// <summary>
		/// Sessions are disposed but stay in the list. Long operations are not touched, and
		/// mDisposed makes a second call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (this.mDisposed)
			{
				return;
			}
			lock (this.agentSessionList)
			{
				foreach (T session in this.agentSessionList)
				{
					session.Dispose();
				}
			}
            this.mDisposed = true;
		}
		protected List<ILongOperation> los = new List<ILongOperation>();
    }
}
