/*
 * Asks the storage manager to retain the sessions of one storage for a window given in minutes,
 * and records success or a wrapped exception in the operation result.
 */
using System;

namespace FSCRLib.Agent.Operations
{
    internal class StorageRetention : QuickOperation<RetentionInfo, NotRequired>
    {
        protected override void PerformInternal(RetentionInfo taskTimeStamps)
        {
            try
            {
                // RetentionMinutes is turned into a TimeSpan, so 90 becomes one hour thirty
                // minutes.
                AgentConfigurator.StorageManager.RetainSessions(taskTimeStamps.StorageId,
                    TimeSpan.FromMinutes(taskTimeStamps.RetentionMinutes));
                operationResult.ResultStatus = ResultType.Success;
            }
            catch (Exception e)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultException = new AgentOperationException(e);
            }
        }
    }
}
