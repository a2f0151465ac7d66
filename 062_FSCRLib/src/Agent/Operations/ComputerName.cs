/*
 * Quick operation that always succeeds and returns the NetBIOS name of the agent's machine from
 * Environment.MachineName.
 */
using System;
using Ellavan;

namespace FSCRLib.Agent.Operations
{
    internal sealed  class ComputerName : QuickOperation<NotRequired, string>
    {
        protected override void PerformInternal(NotRequired param)
        {
            this.operationResult.ResultStatus =  ResultType.Success;
            this.operationResult.ReturnedValueInternal = System.Environment.MachineName;
        }
    }
}
