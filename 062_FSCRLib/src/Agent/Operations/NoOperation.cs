/*
 * Quick operation that does nothing, returns no value and always reports Success.
 */
using Ellavan;

namespace FSCRLib.Agent.Operations
{
    internal sealed  class NoOperation : QuickOperation<NotRequired, NotRequired>
    {
        protected override void PerformInternal(NotRequired param)
        {
            operationResult.ResultStatus = ResultType.Success; 
        }
    }
}
