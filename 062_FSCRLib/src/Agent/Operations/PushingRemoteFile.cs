/*
 * Long operation whose thread waits for a session to deliver the data for one storage folder. It
 * looks up the session once and builds the folder path from the persistent data root and the
 * storage id. It then polls GetOperationParam with this operation's id until the call returns
 * true, throws, or a stop is requested. MessageHandler must be set before Perform.
 */
using System;
using FSCRLib.Agent.Impl;
using FSCRLib.ServerSessions;
using FSCRLib.Impl;
using System.Threading;
using FSCRLib.Properties;


namespace FSCRLib.Agent.Operations
{
    internal class PushingRemoteFile : SimpleLongOperation<StorageData, NotRequired>, IOpManagement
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
            get { return ReturnedValueType.XmlSerializable; }
        }

        #endregion Properties

        protected override OperationThreadBase<NotRequired> GetImpl()
        {
            return new OperationThread(this);
        }

        #region OperationThread class

        sealed class OperationThread : OperationThread<PushingRemoteFile>
        {
            #region Methods

            public OperationThread(PushingRemoteFile operation)
                : base(operation)
            {
            }

            protected override void ThreadRun()
            {
                StorageData sd = operation.Param;

                AgentSession session = operation.MessageHandler.SearchSessionByGuid(operation.SessionId);

                string dataPath = Funcs.Combine(AgentConfigurator.PersistentDataPath, sd.StorageId.ToString());

                // Each pass checks for a stop, then polls, then sleeps 5000 ms; the loop ends only
                // through one of its three breaks.
                while (true)
                {
                    // A stop that arrives during a poll or the sleep is seen only at the top of
                    // the next pass, so an abort can lag by up to one poll plus five seconds.
                    if (IsStopRequested)
                    {
                        OperationResult.ResultStatus = ResultType.Failure;
                        OperationResult.ResultException = new AgentOperationException(Resources.AgentOperationWasAborted);

                        break;
                    }

                    try
                    {
                        // A false answer is not an error: the loop sleeps and asks again, and only
                        // true ends it with Success.
                        if (session.GetOperationParam(operation.OperationId, dataPath))
                        {
                            OperationResult.ResultStatus = ResultType.Success;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        OperationResult.ResultStatus = ResultType.Failure;
                        OperationResult.ResultException = new AgentOperationException(ex);

                        break;
                    }
                    Thread.Sleep(5000);
                }
            }

            #endregion Methods
        }

        #endregion OperationThread class
    }
}
