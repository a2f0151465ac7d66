/*
 * Agent operation that serves one stream of session data in ranges. The first request for a stream
 * id creates a SessionDataSender from the plan manager and stores it among the session's resources
 * under that id, and later requests for the same id reuse it. Every reply carries the stream id,
 * the sender's total length and the requested byte range. Errors become a Failure result with the
 * exception text.
 */
using System;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;
using Ellavan.WSA.Common;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    [ApprovedSecureOperation]
    internal class ReceiveSessionDataOperation : ReceiveDataStreamOperation<ReceiveSessionDataOperation.SessionDataRequest, ReceiveDataPayload>, IOpManagement<HostSession>
    {
        public ReceiveSessionDataOperation(Guid sessionId) : base(sessionId)
        {
        }

        /// <summary>
        /// Set from outside through IOpManagement and used to find this operation's session by
        /// SessionId.
        /// </summary>
        private IOpManager<HostSession> m_MessageHandler;
        public IOpManager<HostSession> MessageHandler
        {
            get { return m_MessageHandler; }
            set { m_MessageHandler = value; }
        }

        protected override void PerformInternal(SessionDataRequest param)
        {
            try
            {
                HostSession sess = MessageHandler.SearchSessionByGuid(SessionId);

                IDisposable disp;
                SessionDataSender sender;
                // A stream already opened in this session is read from its stored sender, so
                // requests at offsets 0, then N, then 2N all use the same sender.
                if (sess.TryGetResourceById(param.DataStreamId, out disp))
                {
                    sender = disp as SessionDataSender;
                }
                else
                {
                    HostServices.Instance.AgentPlanManager.UpdateAgentInfo(param.AgentId);
                    sender = HostServices.Instance.AgentPlanManager.CreateSessionDataSender(param.MonitoringPlanId, param.ServerName);
                    // When no sender can be created the reply is still Success, with FullLength 0
                    // and no data, and nothing is stored, so a later request for the id tries to
                    // create it again.
                    if (sender == null)
                    {
                        operationResult.TypedReturnValue = new ReceiveDataPayload
                                            {
                                                DataStreamId = param.DataStreamId,
                                                FullLength = 0,
                                                Data = null
                                            };
                        operationResult.Status.Result = ResultType.Success;
                        return;
                    }

                    sess.AddResources(param.DataStreamId, sender);
                }

                operationResult.TypedReturnValue = new ReceiveDataPayload
                {
                    DataStreamId = param.DataStreamId,
                    FullLength = sender.Length,
                    Data = sender.ReadRange(param.Offset, param.Length)
                };
                operationResult.Status.Result = ResultType.Success;
            }
            catch (Exception ex)
            {
                operationResult.Status.Result = ResultType.Failure;
                operationResult.Status.ResultException = ex.ToString();
            }
        }

        /// <summary>
        /// Adds to the base range request the server name and monitoring plan id used only when a
        /// new sender has to be created.
        /// </summary>
        [Serializable]
        internal class SessionDataRequest : ReceiveDataRequest
        {
            public string ServerName
            {
                get;
                set;
            }

            public string MonitoringPlanId
            {
                get;
                set;
            }
        }
    }
}
