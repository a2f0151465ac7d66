/*
 * Runs tasks on the .NET thread pool and tracks each one in two sets. A task is in the scheduled
 * set from Execute until a pool thread picks it up, and in the executed set while it runs. The
 * pool thread moves the wrapper from scheduled to executed before running it, so a Terminate or
 * Dispose that removes it first makes the thread skip it. Each set has its own lock, and the move
 * holds the executed-set lock while it removes the wrapper from the scheduled set. Wrappers are
 * disposed when removed after running, when terminated, or when Dispose clears the scheduled set.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using global::Common.Logging;

    using Ellavan.Spa.Common;

    public sealed class ThreadPoolTaskScheduler : ITaskScheduler, IDisposable
    {
        #region Static Fields

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly HashSet<ResourceWrapper<Task>> scheduledTasks = new HashSet<ResourceWrapper<Task>>(new TaskContextComparer());

        private readonly HashSet<ResourceWrapper<Task>> executedTasks = new HashSet<ResourceWrapper<Task>>(new TaskContextComparer());

        private readonly MonitorResourceLock locker = new MonitorResourceLock();

        private readonly MonitorResourceLock executedTasksLock = new MonitorResourceLock();

        #endregion

        public void Execute(Task task, bool ownTask)
        {
            var context = new ResourceWrapper<Task>(task, ownTask);
            // The task is registered before it is queued, so the pool thread always looks for a
            // wrapper that has already been added.
            this.AddScheduledTask(context);

            // A false return means nothing was queued. The wrapper is then detached and removed
            // with disposal before ThreadPoolStartException is thrown.
            if (!ThreadPool.QueueUserWorkItem(a => this.ExecuteCore(context)))
            {
                context.Detach();
                this.SafeRemoveScheduledTask(context);
                throw new ThreadPoolStartException();
            }
        }

        public void Terminate(Task task)
        {
            // Only a task still waiting in the scheduled set is removed. A task that is already
            // running is not affected, and the boolean result is dropped.
            this.RemoveScheduledTask(task);
        }

        public void Dispose()
        {
            HashSet<ResourceWrapper<Task>> tasks;
            using (new AutoLock(this.locker))
            {
                // The set is copied and cleared under the lock, then disposed outside it. Tasks
                // already moved to the executed set are not disposed here.
                tasks = this.scheduledTasks.Clone(CreateStrategy.CreateNoCopy);
                this.scheduledTasks.Clear();
            }

            Utils.Dispose(tasks, false);
        }

        private void ExecuteCore(ResourceWrapper<Task> task)
        {
            var isExecutedTask = false;

            try
            {
                ThreadPoolTaskScheduler.logger.Debug("Execute thread pool task starting.");
                // Returns false when Terminate or Dispose removed the wrapper after it was queued;
                // in that case the task is not run.
                isExecutedTask = this.MoveScheduledTaskToExecuted(task);

                if (isExecutedTask) 
                {
                    task.Get().Execute();
                } 
                else
                {
                    ThreadPoolTaskScheduler.logger.Debug("Skip task for executed, because was removed from scheduled");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the task are logged and not rethrown, so they do not leave the
                // pool thread.
                ThreadPoolTaskScheduler.logger.Error("Execute task failed.", e);
            }
            finally
            {
                // Only a wrapper that was moved is removed and disposed here. A skipped wrapper
                // was already handled by whoever removed it from the scheduled set.
                if (isExecutedTask)
                {
                    this.SafeRemoveExecutedTask(task);
                }
            }
        }

        private bool MoveScheduledTaskToExecuted(ResourceWrapper<Task> task)
        {
            using (new AutoLock(this.executedTasksLock))
            {
                // The wrapper is removed without disposal because it goes on to run. It is added
                // to the executed set only if it was still scheduled.
                var result = this.RemoveScheduledTask(task, false);

                if (result) 
                {
                    this.executedTasks.Add(task);
                }

                return result;
            }
        }

        private void AddScheduledTask(ResourceWrapper<Task> task)
        {
            using (new AutoLock(this.locker))
            {
                this.scheduledTasks.Add(task);
            }
        }

        private void SafeRemoveScheduledTask(ResourceWrapper<Task> task)
        {
            try
            {
                this.RemoveScheduledTask(task, true);
            }
            catch (Exception ex)
            {
                ThreadPoolTaskScheduler.logger.Error("Remove scheduled task failed.", ex);
            }
        }

        private void SafeRemoveExecutedTask(ResourceWrapper<Task> task)
        {
            try
            {
                this.RemoveExecutedTask(task, true);
            }
            catch (Exception ex)
            {
                ThreadPoolTaskScheduler.logger.Error("Remove executed task failed.", ex);
            }
        }

        private bool RemoveScheduledTask(ResourceWrapper<Task> task, bool dispose)
        {
            return this.scheduledTasks.RemoveTask(task, this.locker, dispose);
        }

        private bool RemoveExecutedTask(ResourceWrapper<Task> task, bool dispose)
        {
            return this.executedTasks.RemoveTask(task, this.executedTasksLock, dispose);
        }

        private bool RemoveScheduledTask(Task task)
        {
            using (new AutoLock(this.locker))
            {
                // Matching is by reference on the wrapped task, so an equal but distinct task
                // instance is not found.
                var candidate = this.scheduledTasks.FirstOrDefault(i => ReferenceEquals(i.Get(), task));
                if (candidate == null)
                {
                    return false;
                }

                this.scheduledTasks.Remove(candidate);
                candidate.Dispose();
                return true;
            }
        }
    }
}
