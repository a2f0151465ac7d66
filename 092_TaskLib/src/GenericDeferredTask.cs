/*
 * Wraps any ITask so that it becomes ready only after a fixed delay from the moment the wrapper
 * was created. Equality and hashing pass through to the wrapped task, so a wrapper can be found or
 * removed using either another wrapper or the bare task.
 */
using System;
using UAVR.Common;
using UAVR.Tasks.Common.DeferedProcessing;

namespace TaskLib
{
	public class GenericDeferredTask : IDeferredTask
	{
		#region Fields
		private readonly ITask task;
		/// <summary>
		/// Assigned only in the constructor, so once the delay has passed the wrapper stays ready.
		/// </summary>
		private DateTime createdAt;
		private readonly TimeSpan timespan;
		private readonly UAVR.Common.ILogger logger;
		#endregion

		#region Constructor
		public GenericDeferredTask(UAVR.Common.ILogger logger, ITask task, TimeSpan period)
		{
			this.logger = logger;
			this.task = task;
			this.timespan = period;

			this.createdAt = DateTime.Now;
		}
		#endregion

		#region Equals
		public override bool Equals(object obj)
		{
			GenericDeferredTask other = obj as GenericDeferredTask;
			ITask otherTask = obj as ITask;
			// Compares equal to either another wrapper or a bare ITask that matches the wrapped
			// task.
			if (null == other && null == otherTask) return false;

			return (other != null && this.task.Equals(other.task)) || (otherTask != null && this.task.Equals(otherTask));
		}

		public override int GetHashCode()
		{
			return this.task.GetHashCode();
		}

		public override string ToString()
		{
			return "GenericDeferredTask containing task: " + this.task.ToString();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Uses a strict comparison, so a zero period still needs some time to pass before the
		/// wrapper is ready.
		/// </summary>
		public bool IsReady => DateTime.Now.Subtract(this.createdAt) > this.timespan;

		/// <summary>
		/// Runs the wrapped task once it is taken back from the deferred queue.
		/// </summary>
		public TaskExecutionStatusEnum Execute()
		{
			return this.task.Execute();
		}
		#endregion

	}

}
