/*
 * Creates a storage folder under the agent's persistent data path, named after a freshly generated
 * GUID, and returns that GUID as the new session id. If the folder cannot be created, the result
 * is Failure and wraps the exception.
 */
using System;
using System.IO;
using Ellavan;

namespace FSCRLib.Agent.Operations
{
    internal sealed class CreateStorage : QuickOperation<NotRequired, Guid>
    {
        protected override void PerformInternal(NotRequired param)
        {
			Guid sessionId = Guid.NewGuid();
			string sessionIdPath = Funcs.Combine(AgentConfigurator.PersistentDataPath, sessionId.ToString()); 			
            
			try
            {
                // Creation is skipped when the folder already exists, and in both cases the GUID
                // is returned.
                if (!Directory.Exists(sessionIdPath)) Funcs.CreateDirectory(sessionIdPath);
                operationResult.ResultStatus = ResultType.Success;
                operationResult.ReturnedValueInternal = sessionId;
            }
            catch(Exception exc)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultException = new AgentOperationException(exc);
            }
        }
    }
}
