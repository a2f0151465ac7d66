using TaskLib;
using TaskLib.Collections;

namespace UAVR.Tasks.Common.DeferedProcessing
{
    /// <summary>
    /// A task that waits in the deferred queue until IsReady, then runs like any other task.
    /// </summary>
    public interface IDeferredTask : ITask, IDeferred
    {
    }
}
