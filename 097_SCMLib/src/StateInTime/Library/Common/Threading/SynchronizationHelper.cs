/*
 * Runs code under a named cross-process mutex, and creates named mutexes, semaphores and events
 * whose access list gives the Everyone group full control, so processes under other accounts can
 * open them. SynchronousRun checks its arguments, opens the mutex through
 * CreateAllowEveryoneMutex, waits with WaitOneAbandonSafe, runs the action and then releases the
 * mutex only if the wait succeeded. WaitOneAbandonSafe treats an abandoned mutex as acquired
 * rather than as a failure.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SCMLib.StateInTime.Library.Common.Threading
{
	public static class SynchronizationHelper
	{
		/// <summary>
		/// Adds the Global\ prefix so the Windows kernel object is shared across all sessions
		/// rather than only the caller's; for example "Sync" becomes "Global\Sync".
		/// </summary>
		public static string CreateGlobalWaitHandleName( string mutexName )
		{
			return string.Format(@"Global\{0}", mutexName);
		}
		public static void SynchronousRun( Action action, string mutexName )
		{
			ThrowIfNull( action, "action" );
			ThrowIfNullOrEmpty( mutexName, "mutexName" );
			// A TimeSpan of -1 milliseconds is the value WaitOne treats as an infinite wait, so
			// this overload blocks until the mutex is free.
			SynchronousRun( action, mutexName, new TimeSpan( 0, 0, 0, 0, -1 ) );
		}
		public static void SynchronousRun( Action action, string mutexName, TimeSpan timeout )
		{
			ThrowIfNull( action, "action" );
			ThrowIfNullOrEmpty( mutexName, "mutexName" );
			Mutex mutex = null;
			bool acquired = false;
			// Any exception in this block, including the timeout below and exceptions thrown by
			// the action, is only traced; the caller sees no exception either way.
			try
			{
				mutex = new Mutex( false, mutexName );
				mutex = CreateAllowEveryoneMutex( mutexName );
				if ( !WaitOneAbandonSafe( mutex, timeout ) )
				{
					throw new TimeoutException( "Timeout expired while waiting for mutex to be released" );
				}
				// Set only after the wait succeeds, so the finally block never calls ReleaseMutex
				// on a mutex this thread does not own, which would throw ApplicationException.
				acquired = true;
				action();
			}
			catch ( Exception ex )
			{
				Trace.TraceError( "Attempt to get cross-process lock '{0}' failed with error; {1}", mutexName ?? string.Empty, ex );
			}
			finally
			{
				if ( mutex != null && acquired )
				{
					mutex.ReleaseMutex();
				}
			}
		}
		/// <summary>
		/// Waits with no timeout and swallows AbandonedMutexException, because in that case the
		/// calling thread still gains ownership.
		/// </summary>
		public static void WaitOneAbandonSafe( Mutex waitHandle )
		{
			try
			{
				waitHandle.WaitOne();
			}
			catch ( AbandonedMutexException )
			{
				Trace.TraceInformation( "AbandonedMutexException detected (shutting down?), continuing as normal." );
				return;
			}
		}
		/// <summary>
		/// Returns false on timeout. An AbandonedMutexException means the previous owner ended
		/// without releasing, but the wait still grants ownership to this thread, so it counts as
		/// success.
		/// </summary>
		public static bool WaitOneAbandonSafe( WaitHandle waitHandle, TimeSpan timeout )
		{
			bool result;
			try
			{
				result = waitHandle.WaitOne( timeout );
				return result;
			}
			catch ( AbandonedMutexException )
			{
				Trace.TraceInformation( "AbandonedMutexException detected (shutting down?), continuing as normal." );
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Opens or creates the named mutex without taking ownership, then applies an access list
		/// that holds the single Everyone rule.
		/// </summary>
		public static Mutex CreateAllowEveryoneMutex( string name )
		{
			Mutex mutex = new Mutex( false, name );
			MutexSecurity securitySettings = new MutexSecurity();
			MutexAccessRule rule = GetMutexAccessRuleForAllowEveryone();
			securitySettings.AddAccessRule( rule );
			try
			{
				mutex.SetAccessControl( securitySettings );
			}
			catch ( PlatformNotSupportedException )
			{
				// Mono keeps no access list on a named mutex: every process may open it already.
			}
			return mutex;
		}

		/// <summary>
		/// WorldSid is the Everyone group, and the domain argument may be null because that SID
		/// does not depend on a domain.
		/// </summary>
		private static MutexAccessRule GetMutexAccessRuleForAllowEveryone()
		{
			return new MutexAccessRule(
						  new SecurityIdentifier(
							WellKnownSidType.WorldSid, null),
							MutexRights.FullControl,
							AccessControlType.Allow);
		}

		/// <summary>
		/// initialCount must lie between 0 and maximumCount, and maximumCount must be at least 1,
		/// or the constructor throws; unlike the mutex helper, a PlatformNotSupportedException from
		/// SetAccessControl reaches the caller.
		/// </summary>
		public static Semaphore CreateSemaphore(int initialCount, int maximumCount, string name)
		{
			Semaphore semaphore = new Semaphore(initialCount, maximumCount, name);

			SemaphoreSecurity securitySettings = new SemaphoreSecurity();
			securitySettings.AddAccessRule(new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), SemaphoreRights.FullControl, AccessControlType.Allow));
			semaphore.SetAccessControl(securitySettings);

			return semaphore;
		}

		/// <summary>
		/// If an event with this name already exists, it is opened as is, keeping the initial state
		/// and reset mode it was created with; the same Everyone access list is then applied.
		/// </summary>
		public static EventWaitHandle CreateEvent(string name, bool initialState, EventResetMode mode)
		{
			EventWaitHandle eventWaitHandle = new EventWaitHandle(initialState, mode, name);

			EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
			EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
				EventWaitHandleRights.FullControl, AccessControlType.Allow);
			securitySettings.AddAccessRule(rule);
			eventWaitHandle.SetAccessControl(securitySettings);

			return eventWaitHandle;

		}

		private static void ThrowIfNull( object value, string paramName )
		{
			if ( value == null )
			{
				throw new ArgumentNullException( paramName );
			}
		}

		private static void ThrowIfNullOrEmpty( string value, string paramName )
		{
			if ( string.IsNullOrEmpty( value ) )
			{
				throw new ArgumentException( paramName + " must not be null or empty.", paramName );
			}
		}
	}
}
