/*
 * Holds deferred tasks and hands them out once they are ready. A timer periodically takes all
 * ready tasks out of a DeferredItemQueue and raises TaskReady for each of them. Start must be
 * called before any check runs. Each check stops the timer and re-arms it as a one-shot after it
 * finishes, so checks never overlap.
 */
using System;
using UAVR.Common;
using UAVR.Tasks.Common.DeferedProcessing;

namespace TaskLib
{
	public class DeferedTaskProcessor:IDeferredTaskProcessor
	{
		#region Types
		public delegate void DeferedTaskReadyCallback(IDeferredTask task);
		#endregion

		#region Events
		private DeferedTaskReadyCallback taskReadyHandler;

		public event DeferedTaskReadyCallback TaskReady
		{
			// Lock-free add: combine with the current handler and retry whenever another thread
			// has replaced the field in the meantime.
			add { 
				DeferedTaskReadyCallback handler = taskReadyHandler;
				DeferedTaskReadyCallback oldHandler;
				do {
					oldHandler = handler;
					DeferedTaskReadyCallback newHandler = (DeferedTaskReadyCallback)System.Delegate.Combine (oldHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<DeferedTaskReadyCallback> (ref taskReadyHandler, newHandler, oldHandler);
				} while (handler != oldHandler);
			}
			// Same compare-and-swap retry loop as add, using Delegate.Remove.
			remove { 
				DeferedTaskReadyCallback handler = taskReadyHandler;
				DeferedTaskReadyCallback oldHandler;
				do {
					oldHandler = handler;
					DeferedTaskReadyCallback newHandler = (DeferedTaskReadyCallback)System.Delegate.Remove (oldHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<DeferedTaskReadyCallback> (ref taskReadyHandler, newHandler, oldHandler);
				} while (handler != oldHandler);
			}
		}
		#endregion

		#region Fields
		private readonly DeferredItemQueue<IDeferredTask> queue = new DeferredItemQueue<IDeferredTask>();
		private readonly System.Threading.Timer timer;
		private readonly System.TimeSpan checkQueuePeriod;
        private UAVR.Common.ILogger logger;
		#endregion

		#region Constructor
		public DeferedTaskProcessor(UAVR.Common.ILogger logger, TimeSpan checkQueuePeriod)
		{
            this.logger = logger;
			this.checkQueuePeriod = checkQueuePeriod;
			// Created without a due time, so the timer does not fire until Start calls Change.
			this.timer = new System.Threading.Timer(this.OnTimer);
		}
		#endregion

		#region Public Methods
		public void Start()
		{
			// The first check runs after one second. The given period is replaced by a one-shot
			// schedule after each check.
			this.timer.Change(TimeSpan.FromSeconds(1), this.checkQueuePeriod);
		}

		private void ScheduleNextCheck()
		{
			// A zero period makes this a single callback; OnTimer calls this again after each
			// check to keep the loop going.
			this.timer.Change(this.checkQueuePeriod, TimeSpan.FromSeconds(0));
		}

		public void Stop()
		{
			this.timer.Change(-1, -1);
		}

		private void OnTimer(object state)
		{
			IDeferredTask task = null;
			// Stopping first keeps a slow handler from causing overlapping callbacks.
			this.Stop();

			// Ready tasks are already removed from the queue, so handlers decide whether to run or
			// re-enqueue them.
			foreach (IDeferredTask readyTask in queue.DequeueReadyTasks()) { task = readyTask;
				
				this.RaiseTaskReady(task);
			}

			this.ScheduleNextCheck();
		}

		private void RaiseTaskReady(IDeferredTask task)
		{
			
			// Reads the field once, so handlers removed during the call do not cause a null
			// invocation.
			this.taskReadyHandler?.Invoke(task);
			
		}
		#endregion

		#region Work with context
		public void EnqueueDeferredTask(IDeferredTask task)
		{
            // Null tasks are still enqueued; only the log text handles them.
            this.logger.Info("Enqueueing task: {0}", task != null ? task.ToString() : "<NULL>");
            
			this.queue.Enqueue(task);		
		}

		public void RemoveDeferredTask(IDeferredTask task)
		{
			this.queue.RemoveItem(task);
		}
		#endregion
	}
}
