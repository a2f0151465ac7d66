/*
 * Quick operation that answers with the recurrent task configurations of one storage, taken from
 * the agent's recurrent task monitor.
 */
using FSCRLib.Agent.Version0;
using System;
using System.Collections.Generic;
using System.Linq;


namespace FSCRLib.Agent.Operations
{
    // get recurrent tasks info by storage id (GUID)
    internal class RecurrentTaskListing : QuickOperation<Guid, RecurrentTaskConfigBase[]>
    {
        public RecurrentTaskListing(Guid sessionId)
            : base(sessionId)
        {
        }

        protected override void PerformInternal(Guid param)
        {
            try
            {
                List<RecurrentTaskConfigBase> result = new List<RecurrentTaskConfigBase>(AgentConfigurator.Instance.RecurrentTaskMonitor.GetTasks());
                // Keeps only tasks whose StorageId equals the parameter; if none match, the result
                // is an empty array, still with Success.
                result = result.FindAll(c => c.StorageId == param);
                this.operationResult.ReturnedValueInternal = new List<RecurrentTaskConfigBase>(result).ToArray();
                this.operationResult.ResultStatus = ResultType.Success;
            }
            catch (Exception ex)
            {
                // The exception is caught here, so the status is set before the base Perform would
                // see it.
                this.operationResult.ResultStatus = ResultType.Failure;
                this.operationResult.ResultException = new AgentOperationException(ex);
            }
        }
    }
}
