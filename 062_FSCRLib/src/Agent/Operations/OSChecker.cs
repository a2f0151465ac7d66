/*
 * Quick operation that always succeeds and returns the agent host's OS platform and version from
 * Environment.OSVersion.
 */
using System;
using Ellavan;

namespace FSCRLib.Agent.Operations
{
    internal sealed  class OSChecker : QuickOperation<NotRequired, OperatingSystem>
    {
        protected override void PerformInternal(NotRequired param)
        {
            this.operationResult.ResultStatus =  ResultType.Success;
            this.operationResult.ReturnedValueInternal = System.Environment.OSVersion;
        }
    }
}
