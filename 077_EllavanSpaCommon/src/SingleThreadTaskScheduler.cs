/*
 * Runs each task synchronously on the calling thread. When ownTask is set, it disposes the task
 * even if the task throws. Terminate and Dispose do nothing, because no task outlives Execute.
 */
using System;


namespace Ellavan.Spa.Common
{
	public sealed class SingleThreadTaskScheduler : ITaskScheduler, IDisposable
	{
		// synchronous operation
		public void Execute(Task task, bool ownTask)
		{
			if (task == null)
			{
				throw new ArgumentNullException("task");
			}

			try
			{
				task.Execute();
			}
			finally
			{
				if (ownTask)
				{
					task.Dispose();
				}
			}
		}

		public void Terminate(Task task)
		{
			// do nothing
		}

		public void Dispose()
		{
			// do nothing
		}
	}
}
