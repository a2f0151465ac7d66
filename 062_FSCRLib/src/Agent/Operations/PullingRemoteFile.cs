/*
 * Long operation that hands a stored data folder to a session on a background thread. It finds the
 * agent session by this operation's session id, builds the folder path from the persistent data
 * root and the storage id, and passes that path with the relative paths to the session.
 * MessageHandler must be assigned before Perform, since the thread reads it. The thread's result
 * records success or any caught exception.
 */
using System;
using FSCRLib.Agent.Impl;
using FSCRLib.Impl;
using FSCRLib.ServerSessions;


namespace FSCRLib.Agent.Operations
{
    internal class PullingRemoteFile : SimpleLongOperation<StorageData, NotRequired>, IOpManagement
    {
        #region Fields

        MessageHandler messageHandler;

        #endregion Fields

        #region Properties

        public MessageHandler MessageHandler
        {
            get { return this.messageHandler; }
            set { this.messageHandler = value; }
        }

        public override ReturnedValueType ReturnedValueType
        {
            get { return ReturnedValueType.Gfd; }
        }

        #endregion Properties

        protected override OperationThreadBase<NotRequired> GetImpl()
        {
            return new OperationThread(this);
        }

        #region OperationThread class

        sealed class OperationThread : OperationThread<PullingRemoteFile>
        {
            #region Methods

            public OperationThread(PullingRemoteFile operation)
                : base(operation)
            {
            }

            protected override void ThreadRun()
            {
                StorageData sd = operation.Param;
                try
                {
                    AgentSession session = operation.MessageHandler.SearchSessionByGuid(operation.SessionId);

                    // Example: root R and storage id G give the folder R combined with the string
                    // form of G.
                    string gfd = Funcs.Combine(AgentConfigurator.PersistentDataPath, sd.StorageId.ToString());

                    session.PutOperationResult(operation.OperationId, gfd, sd.RelativeDataPaths);
                    OperationResult.ResultStatus = ResultType.Success;
                }
                catch (Exception ex)
                {
                    // A null handler, a null session from the lookup, or a failing
                    // PutOperationResult all end here as Failure.
                    OperationResult.ResultStatus = ResultType.Failure;
                    OperationResult.ResultException = new AgentOperationException(ex);
                }
            }

            #endregion Methods
        }

        #endregion OperationThread class
    }
}
