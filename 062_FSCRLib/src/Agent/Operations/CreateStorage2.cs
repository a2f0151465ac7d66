/*
 * Creates the persistent storage folder for a session GUID supplied by the caller and returns no
 * value. Repeated calls with one GUID succeed because an existing folder is left as it is.
 */
using System;
using System.IO;
using Ellavan;

namespace FSCRLib.Agent.Operations
{
    internal sealed class CreateStorage2 : QuickOperation<Guid, NotRequired>
    {
        protected override void PerformInternal(Guid param)
        {
			Guid sessionId = param;
			string sessionIdPath = Funcs.Combine(AgentConfigurator.PersistentDataPath, sessionId.ToString()); 			
            
			try
            {
                if (!Directory.Exists(sessionIdPath)) Funcs.CreateDirectory(sessionIdPath);
                operationResult.ResultStatus = ResultType.Success;
            }
            catch(Exception exc)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultException = new AgentOperationException(exc);
            }
        }
    }
}
