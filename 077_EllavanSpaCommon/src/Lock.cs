/*
 * Provides ILockPolicy implementations, which are Lock/Unlock pairs, plus two disposable guards.
 * NoLockPolicy does nothing. MonitorResourceLock uses Monitor on an object it is given or creates.
 * ClassLevelLockPolicy shares one static monitor per type argument. EventWrapper blocks on an
 * event handle. AutoLock and AutoMutexLock acquire in their constructor and release in Dispose, so
 * they belong in using blocks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;
using System.Threading;

namespace Ellavan.Spa.Common
{
	public class NoLockPolicy : ILockPolicy
	{
		public void Lock()
		{
			// just skip
		}

		public void Unlock()
		{
			// just skip
		}
	}

	public class MonitorResourceLock : ILockPolicy
	{
		private readonly object syncObj;

		/// <summary>
		/// Each default-constructed instance locks its own new object, so two such instances never
		/// exclude each other.
		/// </summary>
		public MonitorResourceLock()
			: this(new object())
		{
		}

		public MonitorResourceLock(object source)
		{
			this.syncObj = source;
		}

		public void Lock()
		{
			Monitor.Enter(syncObj);
		}

		public void Unlock()
		{
			Monitor.Exit(syncObj);
		}
	}

	public class ClassLevelLockPolicy<T> : ILockPolicy where T : class
	{
		/// <summary>
		/// There is one monitor for each closed type T, shared by every instance of
		/// ClassLevelLockPolicy&lt;T&gt;.
		/// </summary>
		private static readonly MonitorResourceLock lockImp = new MonitorResourceLock();

		public void Lock()
		{
			ClassLevelLockPolicy<T>.lockImp.Lock();
		}

		public void Unlock()
		{
			ClassLevelLockPolicy<T>.lockImp.Unlock();
		}
	}

	public sealed class EventWrapper : ILockPolicy, IDisposable
	{
		private readonly EventWaitHandle lockImp;

		#region CTORs
		/// <summary>
		/// With AutoReset, each Unlock lets exactly one Lock through. With ManualReset, the event
		/// stays signaled after Unlock, so later Lock calls do not block.
		/// </summary>
		public EventWrapper(bool initialState, EventResetMode mode)
		{
			lockImp = new EventWaitHandle(initialState, mode);
		}

		#endregion

		#region ILockPolicy Members

		public void Lock()
		{
			lockImp.WaitOne();
		}

		public void Unlock()
		{
			lockImp.Set();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			lockImp.Close();
		}

		#endregion
	}

	public sealed class AutoLock : IDisposable
	{
		private ILockPolicy policy;

		public AutoLock(ILockPolicy source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// The policy is stored only after Lock succeeds, so a throwing Lock leaves nothing for
			// Dispose to release. Setting the field to null in Dispose makes a second Dispose a
			// no-op.
			source.Lock();
			policy = source;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (policy != null)
			{
				policy.Unlock();
				policy = null;
			}
		}

		#endregion IDisposable Members
	}

	public class AutoMutexLock : IDisposable
	{
		private readonly Mutex mutex;

		public AutoMutexLock(Mutex mutex)
		{
			this.mutex = Throw.IfNullElseReturn(mutex, "mutex");
			// The mutex is owned by the constructing thread, and Dispose must run on that thread
			// to release it.
			mutex.WaitOne();
		}

		#region IDisposable Members

		public void Dispose()
		{
			mutex.ReleaseMutex();
		}
		#endregion
	}
}
