/*
 * A disposable unit of work around one Action. Its status lives in a volatile field, and a
 * manual-reset completion event is created lazily only when a wait needs it. Execute moves the
 * status from Created to Running and then to a final state, and signals the event if one was
 * requested. The static WaitAll and WaitAny collect completion events, with a cancellation handle
 * in some overloads, into waits of at most 64 handles. Dispose is allowed only once the task has
 * finished or was canceled without running.
 */
using Ellavan.Spa.Common.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.Spa.Common
{
	public sealed class Task : IDisposable
	{
		private readonly Action action;
		/// <summary>
		/// Created by CompletedEvent and owned by the task; Dispose closes it and resets it to
		/// null.
		/// </summary>
		private ManualResetEvent completionEvent;
		// do not lock
		private volatile TaskStatus status;
		private readonly CancellationToken cancellationToken;
		// infinite timeout for the underlying wait functions
		private const uint unsignedInfinite = 0xFFFFFFFF;
		/// <summary>
		/// Set before the event's initial state is chosen, so Execute's finally knows it must
		/// signal the event.
		/// </summary>
		private volatile bool isCompleteEventRequested;
		/// <summary>
		/// The largest number of handles passed to one multi-object wait; ValidateWaitHandlesCount
		/// enforces it.
		/// </summary>
		private const int MaximumWaitObjects = 64;

		#region CTORs
		public Task(Action action)
			:this(action, CancellationToken.None)
		{
		}

		public Task(Action action, CancellationToken cancellationToken)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			this.action = action;
			this.status = TaskStatus.Created;
			this.cancellationToken = cancellationToken;
			this.isCompleteEventRequested = false;
		}
		#endregion CTORs

		/// <summary>
		/// If the token is already canceled, the action never runs and the status becomes Canceled.
		/// An OperationCanceledException from the action also yields Canceled, and any other
		/// exception yields Faulted. In both exception cases the exception is rethrown after the
		/// status is set.
		/// </summary>
		public void Execute()
		{
			try
			{
				if (cancellationToken.IsCancellationRequested)
				{
					status = TaskStatus.Canceled;
					return;
				}

				// running
				status = TaskStatus.Running;

				try
				{
					action();
					// completed 
					status = TaskStatus.RanToCompletion;
				}
				catch (OperationCanceledException)
				{
					status = TaskStatus.Canceled;
					throw;
				}
				catch // all other exceptions
				{
					status = TaskStatus.Faulted;
					throw;
				}
			}
			finally
			{
				// This runs on every path, including the early cancel return, so waiters on a
				// requested event are always released.
				if (isCompleteEventRequested)
				{
					CompletedEvent.Set();
				}
			}
		}

		#region Properties
		public bool IsCanceled
		{
			get
			{
				return status == TaskStatus.Canceled;
			}
		}

		public bool IsCompleted
		{
			get
			{
				// The volatile field is read once so that all three comparisons test the same
				// value.
				TaskStatus status = this.status;
				return (status == TaskStatus.RanToCompletion || status == TaskStatus.Faulted || status == TaskStatus.Canceled);
			}
		}

		public bool IsFaulted
		{
			get
			{
				return status == TaskStatus.Faulted;
			}
		}

		public TaskStatus Status
		{
			get
			{
				return status;
			}
		}
		#endregion Properties

		public bool Wait(TimeSpan timeout)
		{
			// The fast path avoids creating the event for a task that has already finished.
			bool completed = IsCompleted;
			if (!completed)
			{
				completed = CompletedEvent.WaitOne(timeout);
			}

			return completed;
		}

		// wait until all tasks completed
		public static bool WaitAll(Task[] tasks, TimeSpan timeout, CancellationToken cancellationToken)
		{
			// Tasks go in chunks of 63, leaving one slot for the token's handle. For example, 130
			// tasks wait as 63, 63 and 4. Each chunk gets the full timeout, so the total time can
			// exceed it. The method returns false at the first chunk that times out.
			for (int started = 0; started < tasks.Length; started += MaximumWaitObjects - 1)
			{
				var range = SubArray(tasks, started, Math.Min(tasks.Length - started, MaximumWaitObjects - 1));
				if(WaitTasksCore(range, timeout, cancellationToken, true) == false)
				{
					return false;
				}
			}

			return true;
		}

		public static bool WaitAll(Task[] tasks, TimeSpan timeout)
		{
			// Without a token, chunks hold 64 tasks. For example, 130 tasks wait as 64, 64 and 2.
			for (int started = 0; started < tasks.Length; started += MaximumWaitObjects)
			{
				var range = SubArray(tasks, started, Math.Min(tasks.Length - started, MaximumWaitObjects));
				if(WaitAllCore(range, timeout) == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Waits on one batch. Null or empty input, a null element, more than 64 tasks, or a
		/// timeout outside the allowed range throw before any wait.
		/// </summary>
		public static bool WaitAllCore(Task[] tasks, TimeSpan timeout)
		{
			if (tasks == null)
			{
				throw new ArgumentNullException("tasks");
			}

			if (tasks.Any(i => i == null))
			{
				throw new ArgumentNullException("task");
			}

			ValidateTimeout(timeout);

			WaitHandle[] waitableTasks = tasks.Select(i => i.CompletedEvent).ToArray();
			ValidateWaitHandlesCount(waitableTasks.Length);

			const bool waitAll = true;
			uint result = Utils.WaitForMultipleObjects(waitableTasks, waitAll, (uint)timeout.TotalMilliseconds);

			// NOTE: this condition must never hit because the completed events are manual
			// reset and, therefore, cannot be abandoned
			if (result >= Utils.WaitAbondonedMutex0 && result < Utils.WaitAbondonedMutex0 + waitableTasks.Length)
			{
				throw new AbandonedMutexException();
			}

			// Any result other than the timeout code means every event was signaled.
			return result != Utils.WaitTimeout;
		}

		public static bool WaitAny(Task[] tasks, TimeSpan timeout, CancellationToken cancellationToken)
		{
			// Returns true when at least one task finished. A signaled token throws
			// OperationCanceledException instead.
			return WaitTasksCore(tasks, timeout, cancellationToken, false);
		}
		
		// NOTE: this method waits for only 63(one event occupied with task's completed event) handles
		public static uint WaitAny(Task task, WaitHandle[] events)
		{
			// The task's event takes index 0, so a result of 0 means the task finished, and a
			// result of i means events[i - 1] was signaled. The wait has no timeout.
			List<WaitHandle> waitableTasks = new List<WaitHandle> { task.CompletedEvent };
			waitableTasks.AddRange(events);

			const bool waitAll = false;
			uint result = Utils.WaitForMultipleObjects(waitableTasks.ToArray(), waitAll, unsignedInfinite);

			if (result >= Utils.WaitAbondonedMutex0 && result < Utils.WaitAbondonedMutex0 + waitableTasks.Count)
			{
				throw new AbandonedMutexException();
			}

			return result;
		}

		private static bool WaitTasksCore(ICollection<Task> tasks, TimeSpan timeout, CancellationToken cancellationToken, bool waitAll)
		{
			if (tasks == null)
			{
				throw new ArgumentNullException("tasks");
			}

			if (tasks.Any(i => i == null))
			{
				throw new ArgumentNullException("task");
			}

			ValidateTimeout(timeout);

			ValidateWaitHandlesCount(tasks.Count);

			// NOTE: we add cancellation token's handle by worn-out design 
			List<WaitHandle> waitableTasks = new List<WaitHandle> { cancellationToken.WaitHandle };
			waitableTasks.AddRange(tasks.Select(i => i.CompletedEvent));

			uint result = Utils.WaitForMultipleObjects(waitableTasks.ToArray(), waitAll, (uint)timeout.TotalMilliseconds);

			// NOTE: this condition hits when one or all of *completed event handles* become AbondonedMutex,
			// that should not happen, because completed events are manual reset
			if (result >= Utils.WaitAbondonedMutex0 && result < Utils.WaitAbondonedMutex0 + waitableTasks.Count)
			{
				throw new AbandonedMutexException();
			}
			else if (result == 0)
			{
				// the cancellation token's handle is signaled
				throw new OperationCanceledException();
			}

			return result != Utils.WaitTimeout;
		}

		#region IDispose members
		public void Dispose()
		{
			bool isCanceled = cancellationToken.IsCancellationRequested;
			// A task that is still Created while its token is canceled may be disposed. A task
			// with a canceled token that is still Running may not.
			if ((!IsCompleted && !isCanceled) || (isCanceled && status == TaskStatus.Running))
			{
				throw new InvalidOperationException(Resources.TaskNotFinishedExceptionMessage);
			}

			ManualResetEvent tmpEvent = completionEvent;
			if (tmpEvent != null)
			{
				// The event is set before it is closed, so waits already in progress see it
				// signaled.
				tmpEvent.Set();
				tmpEvent.Close();
				completionEvent = null;
			}
		}
		#endregion IDispose members

		#region Private members
		private ManualResetEvent CompletedEvent
		{
			get
			{
				// The event starts signaled if the task has already completed. The flag is raised
				// before IsCompleted is read, so a completion after that read is caught either by
				// Execute's finally or by the recheck below.
				if (completionEvent == null)
				{
					isCompleteEventRequested = true;
					bool completed = IsCompleted;

					using (ResourceWrapper<ManualResetEvent> res = new ResourceWrapper<ManualResetEvent>(new ManualResetEvent(completed), true))
					{
						// Only the first published event is kept. A losing event stays attached to
						// its wrapper and is disposed when the using block ends.
						if (Interlocked.CompareExchange(ref completionEvent, res.Get(), null) == null)
						{
							try
							{
								if (completed == false && IsCompleted == true)
								{
									// the task completed while the event was being created - set it
									res.Get().Set();
								}
							}
							finally
							{
								// the event is now owned by the task
								res.Detach();
							}
						}
					}				
				}

				return completionEvent;
			}
		}

		private static void ValidateTimeout(TimeSpan timeout)
		{
			long ms = (long)timeout.TotalMilliseconds;
			// -1 ms means an infinite wait and is allowed; for example, -2 ms or anything above
			// int.MaxValue ms throws.
			if (ms < -1 || ms > int.MaxValue)
			{
				throw new ArgumentOutOfRangeException("timeout");
			}
		}

		private static void ValidateWaitHandlesCount(int count)
		{
			// An empty set of handles is rejected with ArgumentNullException, and more than 64
			// handles with NotSupportedException.
			if (count == 0)
			{
				throw new ArgumentNullException("waitHandles", Resources.WaitHandlesSizeConstraints);
			}

			if (count > MaximumWaitObjects)
			{
				throw new NotSupportedException(Resources.NotSupportedExceptionMaxWaitHandlesMessage);
			}
		}

		private static T[] SubArray<T>(T[] data, int index, int length)
		{
			T[] result = new T[length];
			Array.Copy(data, index, result, 0, length);
			return result;
		}
		#endregion Private members

	}

	/// <summary>
	/// Two wrappers are equal when they hold the same task instance, and two nulls are equal. Task
	/// does not override GetHashCode, so the hash follows identity too.
	/// </summary>
	class TaskContextComparer : IEqualityComparer<ResourceWrapper<Task>>
	{
		#region IEqualityComparer<ResourceWrapper<Task>> Members

		public bool Equals(ResourceWrapper<Task> x, ResourceWrapper<Task> y)
		{
			if (x != null)
			{
				return y != null && ReferenceEquals(x.Get(), y.Get());
			}
			else
			{
				return y == null;
			}
		}

		public int GetHashCode(ResourceWrapper<Task> obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			return obj.Get().GetHashCode();
		}

		#endregion IEqualityComparer<ResourceWrapper<Task>> Members
	}
}
