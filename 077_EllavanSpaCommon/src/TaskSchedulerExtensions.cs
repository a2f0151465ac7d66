/*
 * Scheduler and task-set helpers. SafeExecute hands a task to a scheduler that takes ownership,
 * and RemoveTask removes a wrapped task from a set under a caller-supplied lock.
 */
using System;
using System.Collections.Generic;


namespace Ellavan.Spa.Common
{
	public static class TaskSchedulerExtensions
	{
		public static void SafeExecute(this ITaskScheduler taskScheduler, Task task, bool ownsTask = true)
		{
			if (taskScheduler == null)
			{
				throw new ArgumentNullException("taskScheduler");
			}

			if (task == null)
			{
				throw new ArgumentNullException("task");
			}

			// The scheduler is told it owns the task, so Detach stops the wrapper from disposing
			// it again after a normal return. If Execute throws, the wrapper is disposed with the
			// task still attached, and it disposes the task only when ownsTask is true.
			using(ResourceWrapper<Task> context = new ResourceWrapper<Task>(task, ownsTask))
			{
				taskScheduler.Execute(task, true);
				context.Detach();
			}
		}

		internal static bool RemoveTask(this HashSet<ResourceWrapper<Task>> tasks, ResourceWrapper<Task> task, ILockPolicy lockPolicy, bool dispose)
		{
			bool removed;

			using(new AutoLock(lockPolicy))
			{
				// When dispose is true, the wrapper is disposed even if it was not in the set.
				removed = tasks.Remove(task);
				if (dispose)
				{
					task.Dispose();
				}
			}

			return removed;
		}
	}
}
