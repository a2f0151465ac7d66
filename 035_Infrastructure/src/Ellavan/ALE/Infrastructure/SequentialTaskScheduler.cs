namespace Ellavan.ALE.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Allowes to execute tasks since it is implemented usig a single thread.
    /// Tasks from this task scheduler can be instanced using Factory
    /// </summary>
    public class SequentialTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Tells TaskFactory and Parallel never to expect more than one task running at a time from
        /// this scheduler.
        /// </summary>
        public override int MaximumConcurrencyLevel => 1;

        /// <summary>Queues a Task to be executed.</summary>
        /// <param name="task">The task to be executed.</param>
        protected override void QueueTask(Task task)
        {
            // Runs the task synchronously on the thread that queued it, so starting a task blocks
            // until it finishes; the result is ignored because a task already run elsewhere simply
            // reports false.
            var _ = TryExecuteTask(task);
        }

        /// <summary>
        /// Determines whether the provided Task can be executed synchronously
        /// in this call, and if it can, executes it.
        /// </summary>
        /// <param name="task">The Task to be executed.</param>
        /// <param name="taskWasPreviouslyQueued">A Boolean denoting whether or not task has previously been
        /// queued. If this parameter is True, then the task may have been
        /// previously queued (scheduled); if False, then the task is known not
        /// to have been queued, and this call is being made in order to
        /// execute the task inline without queuing it.</param>
        /// <returns>Whether the task was executed.</returns>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Always inlines regardless of prior queuing; TryExecuteTask guarantees a task body
            // runs at most once.
            return TryExecuteTask(task);
        }

        /// <summary>For debugger support only, generates an enumerable of Task
        /// instances currently queued to the scheduler waiting to be executed.
        /// </summary>
        /// <returns>An enumerable that allows a debugger to traverse the
        /// tasks currently queued to this scheduler.</returns>
        /// <remarks>This scheduler doesn't queue tasks, so this always
        /// returns an empty enumerable.</remarks>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return Enumerable.Empty<Task>();
        }
    }
}
