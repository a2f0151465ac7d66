/*
 * Base for tasks that set their own next run time. Each task stores when it may run again and
 * reports IsReady once that moment has passed. Execute combines the subclass's Enabled and Perform
 * results into a retry-or-success status and pushes the next run time forward when a retry is
 * needed.
 */
using System;
using System.Runtime.CompilerServices;
using TaskLib.Collections;
using UAVR.Common;
using UAVR.Tasks.Common.DeferedProcessing;

namespace TaskLib
{
	public abstract class BaseDeferedTask : BaseTask, IDeferredTask
	{
		#region Fields
		private readonly UAVR.Common.ILogger logger;
		private readonly TimeSpan defaultTimout;
		/// <summary>
		/// Starts at construction time, so a new task is ready at once.
		/// </summary>
		private DateTime nextExecutionTime = DateTime.Now;
		#endregion

		#region Constructor
		public BaseDeferedTask(UAVR.Common.ILogger logger, string ID, TaskType type, TimeSpan disableTaskRescheduleTimeout) : base(ID, type)
		{
			this.logger = logger;
			this.defaultTimout = disableTaskRescheduleTimeout;
		}
		#endregion

		#region Properties
		public abstract bool Enabled { get; }

		protected virtual TimeSpan DefaultDelayToNextExecution { get{ return TimeSpan.FromMinutes(1);} }

		public bool IsReady {
			// Ready when the next run time is now or already past; a zero difference counts as
			// ready.
			get { return this.nextExecutionTime - DateTime.Now <= TimeSpan.Zero; }
		}
		#endregion

		#region Public Methods
		public override TaskExecutionStatusEnum Execute()
		{
			// A disabled task is not performed at all and waits for the constructor's timeout
			// before it counts as ready again.
			if (!this.Enabled) {
				this.ReSchedule(this.defaultTimout);
				
				this.logger.Debug("BaseDeferedTask.Execute > Task {0} NOT Enabled, task would be executed later! Task Time triggered={1} ", this.ToString(), this.nextExecutionTime);
				return TaskExecutionStatusEnum.RetryNeeded;
			} else if (this.Perform()) {
				// The delay applies only if Perform did not call ReSchedule itself. For example,
				// with the one-minute default, a task performed at 10:00:00 becomes ready again at
				// 10:01:00.
				if (this.IsReady) this.ReSchedule(this.DefaultDelayToNextExecution);
				
				this.logger.Debug("BaseDeferedTask.Execute > Task {0} ALREADY IN PROGRESS, Task Time triggered={1} ", this.ToString(), this.nextExecutionTime);
				return TaskExecutionStatusEnum.RetryNeeded;
			} else {
				return TaskExecutionStatusEnum.Success;
			}
		}
		#endregion

		#region Processing Methods
		protected abstract bool Perform();

		protected void ReSchedule(TimeSpan timespan)
		{
			// The delay is measured from the current time, not from the previous run time.
			this.nextExecutionTime = DateTime.Now + timespan;
		}
		#endregion
	}
}
