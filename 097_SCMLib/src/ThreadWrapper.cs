using System;
using System.Threading;

using Ellavan.Common.Logger;


namespace SCMLib
{
	/// <summary>
	/// Provides a thread management wrapper.
	/// </summary>
	/// <remarks>This class provides enhanced thread management functionality in comparison with the <see cref="System.Threading.Thread"/> class.</remarks>
	public abstract class ThreadWrapper
	{
		private bool _isBackground;
		private bool _isStopRequested = false;
		private readonly object _threadCreationLocker = new object();
		private readonly ApartmentState _apartmentState = ApartmentState.Unknown;
		private readonly ThreadPriority _threadPriority = ThreadPriority.Normal;
		private Thread _thread;

		/// <summary>
		/// Initializes a new instance of the <see cref="ThreadWrapper"/> class.
		/// </summary>
		protected ThreadWrapper ()
		{
			// Worker threads default to background so they do not keep the process alive.
			IsBackground = true;
			SetIsStopRequested(false);
		}

		/// <summary>
		/// Gets a value indicating whether the thread is background.
		/// </summary>
		/// <value><c>true</c> if the thread is background; otherwise, <c>false</c>.</value>
		/// <remarks>This property indicates whether thread is a background thread.</remarks>
		public bool IsBackground
		{ 
			get
			{ return _isBackground; }
			protected set
			{ _isBackground = value;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the thread is alive.
		/// </summary>
		/// <value><c>true</c> if the thread is alive; otherwise, <c>false</c>.</value>
		public bool IsAlive
		{ 
			get
			{ return (_thread != null) && _thread.IsAlive;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the thread has not been started yet.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is unstarted; otherwise, <c>false</c>.
		/// </value>
		public bool IsUnstarted
		{
				get
				{ return _thread == null || _thread.ThreadState == System.Threading.ThreadState.Unstarted;}
		}		

		/// <summary>
		/// Gets a value indicating whether stop request was issued.
		/// </summary>
		/// <value><c>true</c> if stop request was issued; otherwise, <c>false</c>.</value>
		/// <remarks>Custom thread implementation should frequently check this property in order to recognise stop request. 
		/// When stop request is issed this property value is set to <c>true</c>.
		/// <seealso cref="Stop"/></remarks>
		public bool IsStopRequested
		{
			get
			{ return _isStopRequested;}
		}
		
		private void SetIsStopRequested(bool value)
		{
				_isStopRequested = value;
		}

		/// <summary>
		/// Gets a value indicating whether thread is stopped.
		/// </summary>
		/// <value><c>true</c> if thread was stopped; otherwise, <c>false</c>.</value>
		public bool IsStopped
		{
			get
			{
				// Covers both normal completion and an ended Abort; false before the first Start.
				return (_thread != null) && ( (_thread.ThreadState == System.Threading.ThreadState.Stopped) 
					|| (_thread.ThreadState == System.Threading.ThreadState.Aborted));
			}
		}

		/// <summary>
		/// Gets the thread ID.
		/// </summary>
		public int ThreadId
		{
			get
			{ return _thread?.ManagedThreadId ?? -1;}
		}

		/// <summary>
		/// Method executed by the thread.
		/// </summary>
		/// <remarks>This method has to be implemented by a derived class.</remarks>
		protected abstract void ThreadImpl();

		/// <summary>
		/// Causes the operating system to change the state of the thread running wrappd method to Running.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">The thread is already running.</exception>
		public virtual void Start()
		{
			lock(_threadCreationLocker)
			{
				// Start may be called again once the previous thread has ended; a new Thread
				// object replaces the old one, so the stop flag and IsStopped refer to the latest
				// run only.
				if (IsAlive) throw new InvalidOperationException(GetType().Name + " has already been started. You should call SupervisorTaskListWatcher.EnqueueSubTask instad of SupervisorTaskListWatcher.Start");

				_thread = new Thread (ThreadImpl);
				_thread.Priority = _threadPriority;
				_thread.IsBackground = IsBackground;
				// Must be set before Start; SetApartmentState throws once the thread is running.
				_thread.SetApartmentState(_apartmentState);
				_thread.Start ();
        
			}
		}

		/// <summary>
		/// Stops this thread.
		/// </summary>
		/// <remarks>This method cause the current thread to stop. Custom thread implementation have to check <see cref="IsStopRequested"/> property 
		/// to understand whether a stop request is issued.</remarks>
		public virtual void Stop()
		{
			lock(_threadCreationLocker)
			{
				// Only raises the flag; the thread ends only when ThreadImpl checks
				// IsStopRequested and returns. The flag is never cleared, so a later Start runs
				// with it still set.
				SetIsStopRequested(true);				
				return;
			}
		}

		/// <summary>
		/// Blocks the calling thread until a thread terminates.
		/// </summary>
		public virtual void Join()
		{
			// Join holds the lock while waiting, so Start, Stop and Abort from other threads block
			// until the worker ends; a worker that waits for Stop would then never see the
			// request.
			lock(_threadCreationLocker)
			{
				if (_thread == null) 
					return;

				// Joining an unstarted thread throws, so that case returns at once.
				if (_thread.ThreadState != System.Threading.ThreadState.Unstarted) 
					_thread.Join();
			}
		}

		/// <summary>
		/// Blocks the calling thread until a thread terminates or the specified time elapses.
		/// </summary>
		/// <param name="timeOut">The number of milliseconds to wait for the thread to terminate.</param>
		/// <returns><c>true</c> if the thread has terminated; otherwise, <c>false</c>.</returns>
		public bool Join(int timeOut)
		{
			lock(_threadCreationLocker)
			{
				if(_thread != null && _thread.ThreadState != System.Threading.ThreadState.Unstarted)
					return _thread.Join(timeOut);
				// With no started thread there is nothing to wait for, so the wait counts as
				// finished.
				return true;
			}
		}

		/// <summary>
		/// Raises a ThreadAbortException in the thread.
		/// </summary>
		/// <remarks>If the thread is alive, sets the thread into aborting state and throws a ThreadAbortException in the thread. 
		/// This method is intended for immediate shutdown of the thread and should be used as last resort. For graceful shutdown 
		/// you should use Stop method.</remarks>
		/// <seealso cref="Stop"/>
		public void Abort()
		{
			lock(_threadCreationLocker)
			{
				if (_thread != null)
				{
					// A suspended thread cannot take the abort until it runs again, so it is
					// resumed first.
					if (_thread.ThreadState == System.Threading.ThreadState.Suspended) 
					{
						_thread.Resume();
					}
					_thread.Abort();
					return;
				}
				// Reached only when no thread was ever created, i.e. Start was never called.
				Tracer.TraceFormatInfo(@"Abort() method is called twice on the supervisor task list per {0} instance", GetType().Name);
			}
		}
	}

}
