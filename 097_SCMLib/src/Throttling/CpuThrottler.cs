/*
 * Limits the CPU use of the current process by first placing it in a newly created, uniquely named
 * job. That job is then capped in one of two ways: directly through JobHelper's CPU rate, or by a
 * CpuLimiter that a remote host object runs on a background thread. Each SetCpuRate call first
 * releases the engine a previous call set up, then applies the new one. Auto tries the job cap on
 * supported OS versions and falls back to thread pausing when the call fails as unsupported. The
 * job handle lives as long as the object and is closed in Dispose, which also tears down the
 * remote objects.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using remotinghost;

namespace SCMLib.Throttling
{
	public class CpuThrottler:IDisposable
	{
		/// <summary>
		/// Win32 error code that SelectEngine treats as the signal to fall back to thread pausing.
		/// </summary>
		private const int ErrorNotSupported = 50;

		private readonly IntPtr _jobHandle;
		private string _jobName;

		private RemoteActivatorClient _cli;
		private CpuThrottlerObj _cpuThrottlerObj;
		private int _rate;
		private CpuLimitEngine _engine;
		private bool _isSetCpuRateFuncCalled;
		private bool _disposed;

		public CpuThrottler()
		{
			// The job is created and the process assigned to it before any rate is set, so both
			// engines act on the same job: one through the handle, the other through _jobName.
			_jobHandle = CreateJob();
			Rate = 0;
		}

		private IntPtr CreateJob()
		{
			_jobName = Guid.NewGuid().ToString();
			var handle = JobHelper.CreateJob(_jobName);

			using (var p = Process.GetCurrentProcess())
				JobHelper.AssignJobToProcess(handle, p.Handle);

			return handle;
		}

		public int Rate
		{
			get { return _rate; }
			private set { _rate = value; }
		}

		public CpuLimitEngine Engine
		{
			get { return _engine ; }

			private set { _engine = value; }
		}

		public CpuLimitEngine SetCpuRate(int rate, CpuLimitEngine cle)
		{
			// The flag keeps ReleaseEngine from running before any engine was chosen. After that,
			// it resets a prior job cap to 100 or disposes the remote limiter, so the old limit
			// does not stay in force.
			if (_isSetCpuRateFuncCalled) ReleaseEngine(Engine);
			
			switch (cle)
			{
				case CpuLimitEngine.Auto:
					Engine = SelectEngine(rate);
					break;
				case CpuLimitEngine.JobCpuRateControl:					
					SetJobCpuRate(rate);
					Engine = cle;
					break;
				case CpuLimitEngine.ThreadPause:
					SetThreadPause(rate);
					Engine = cle;
					break;
				default:
					throw new ArgumentOutOfRangeException("cle", cle, null);
			}

			_isSetCpuRateFuncCalled = true;
			Rate = rate;
			
			return Engine;
		}

		private CpuLimitEngine SelectEngine(int rate)
		{
			var result = default(CpuLimitEngine);
			var osver = Funcs.GetOsVersion(null);
			
			if (osver >= JobHelper.MinimalSupportedVersion && osver < JobHelper.MinimalUnsupportedVersion)
			{
				try
				{
					SetJobCpuRate(rate);
					result = CpuLimitEngine.JobCpuRateControl;
				}
				catch (Win32Exception e)
				{
					// Any other native error propagates.
					if (e.NativeErrorCode == ErrorNotSupported)
					{
						SetThreadPause(rate);
						result = CpuLimitEngine.ThreadPause;
					}
					else throw;
				}
				
			}
			else
			{
				SetThreadPause(rate);
				result = CpuLimitEngine.ThreadPause;
			}

			return result;
		}

		private void SetJobCpuRate(int rate)
		{
			JobHelper.SetCpuRate(_jobHandle, rate);
		}

		private void SetThreadPause(int rate)
		{
			// The remote host is picked to match this process's bitness: a 4-byte pointer means
			// x86.
			var hostProcessPlatform = IntPtr.Size == 4 ? HostProcessPlatform.x86 : HostProcessPlatform.x64; 

			// The client and remote object are created once and reused; later calls only change
			// the rate.
			if (_cli == null)
			{
				_cli = new RemoteActivatorManager(hostProcessPlatform).GetClient();
				_cpuThrottlerObj = _cli.CreateInstance<CpuThrottlerObj>(new object[] { _jobName });
			}

			_cpuThrottlerObj.SetCpuRate(rate);
		}

		private void ReleaseEngine(CpuLimitEngine cle)
		{
			switch (cle)
			{
				case CpuLimitEngine.JobCpuRateControl:					
					JobHelper.SetCpuRate(_jobHandle, 100);
					break;
				case CpuLimitEngine.ThreadPause:
					ReleaseThreadPause();
					break;
				default:
					throw new ArgumentOutOfRangeException("cle", cle, null);
			}

		}

		private sealed class CpuThrottlerObj:MarshalByRefObject,IDisposable
		{
			private SCMLib.Throttling.CpuLimiter.CpuLimiter _limiter;
			private string _jobName;
			private SCMLib.ThreadManagement.CancellationTokenSource CancellationTokenSource = new SCMLib.ThreadManagement.CancellationTokenSource();
			private bool _processing;

			public CpuThrottlerObj(string jobName)
			{
				_jobName = jobName;
			}
			
			public void SetCpuRate(int rate)
			{
				if (_limiter == null)
				{
					// The first call starts the limiter loop on a background thread; later calls
					// only update Limit on the running limiter.
					_limiter = new SCMLib.Throttling.CpuLimiter.CpuLimiter(rate, 100, 10);
					var thr = new Thread(Throttling){IsBackground = true };
					thr.Start();
				}
				_limiter.Limit = rate;
			}

			private void Throttling()
			{
				_limiter.Start(_jobName, true, CancellationTokenSource.Token);
			}
	
			protected void Dispose (bool disposing)
			{
				// The _processing flag makes a repeated Dispose cancel only once.
				if (!_processing)
				{
					CancellationTokenSource.Cancel();
					if (disposing)
						CancellationTokenSource.Dispose();
					_processing = true;
				}
			}

			public void Dispose()
			{
				Dispose(true);
			}
		}

		#region Implementation of IDisposable
		protected virtual void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing)
				{
					// Remote cleanup runs only when disposing, while the job handle is closed in
					// both cases.
					ReleaseThreadPause();
				}

				if (this._jobHandle != IntPtr.Zero) CpuLimiter.NativeMethods.CloseHandle(this._jobHandle);

				this._disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		private void ReleaseThreadPause()
		{
			if (_cpuThrottlerObj != null)
			{
				// The remote object is disposed, which cancels its limiter, before it is
				// disconnected; then the client itself is disposed.
				_cpuThrottlerObj.Dispose();
				_cli.Disconnect(_cpuThrottlerObj);
				_cpuThrottlerObj = null;
			}

			if (_cli != null)
			{
				_cli.Dispose();
				_cli = null;
			}
		}
	}
}
