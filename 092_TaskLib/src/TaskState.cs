/*
 * Declares the processor contracts for adding and removing immediate tasks and for adding and
 * removing deferred tasks.
 */
using TaskLib;
using UAVR.Tasks.Common.DeferedProcessing;

namespace TaskLib
{

    public interface IDeferredTaskProcessor
    {
        void EnqueueDeferredTask(IDeferredTask task);
        void RemoveDeferredTask(IDeferredTask task);
    }



    public interface ITaskProcessor
    {
        void EnqueueTask(ITask task);

        void RemoveTask(ITask task);
    }
}
