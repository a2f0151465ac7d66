/*
 * Adds, updates or removes a recurrent system ACL task in the agent's task monitor, depending on
 * the action carried in the task config.
 */
using System;

using FSCRLib.Agent.Version0;

namespace FSCRLib.Agent.Operations
{
    internal class SystemAclSchedule : QuickOperation<SystemAclTaskConfig, NotRequired>
    {
        protected override void PerformInternal(SystemAclTaskConfig config)
        {
            try
            {
                var monitor = AgentConfigurator.Instance.RecurrentTaskMonitor;
                // Only DisableTask removes the task; Check, Overwrite and Append all go to
                // UpdateTask.
                if (config.Activity.Action == SystemAclTask.ActionType.DisableTask)
                {
                    monitor.RemoveTask(config, 30000);
                }
                else
                {
                    // add or update task
                    monitor.UpdateTask(config);
                }
            }
            catch (Exception e)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultException = new AgentOperationException(e);

                // Returning here keeps the Failure status from being replaced by the Success
                // assignment below.
                return;
            }

            operationResult.ResultStatus = ResultType.Success;
        }
    }
}
