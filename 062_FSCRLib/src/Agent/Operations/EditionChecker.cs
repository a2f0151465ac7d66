/*
 * Quick operation that always succeeds and returns the edition held in Globals.Edition.
 */
using Ellavan;

namespace FSCRLib.Agent.Operations
{
    internal sealed  class EditionChecker : QuickOperation<NotRequired, EditionType>
    {
        protected override void PerformInternal(NotRequired param)
        {
            this.operationResult.ResultStatus =  ResultType.Success;
            this.operationResult.ReturnedValueInternal = Globals.Edition;
        }
    }
}
