using System;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.ALE.Services.API;

namespace Ellavan.ALE
{
	/// <summary>
	/// Calls back on the thread pool after dueTime seconds, then every period seconds (a negative
	/// period: once). Ticks never overlap; a stop cancels the running tick's token and StopAsync
	/// ends when that tick has returned.
	/// </summary>
	internal sealed class Timer : ITimer, IDisposable
	{
		private readonly object sync = new object();
		private System.Threading.Timer timer;
		private CancellationTokenSource cancellation;
		private Action<CancellationToken> callback;
		private Task running = Task.CompletedTask;

		public bool IsStarted
		{
			get { lock (sync) return timer != null; }
		}

		public void Start(Action<CancellationToken> callback, double dueTime, double period)
		{
			lock (sync)
			{
				if (timer != null)
					throw new InvalidOperationException("The timer is already started.");

				this.callback = callback;
				cancellation = new CancellationTokenSource();
				timer = new System.Threading.Timer(Tick, cancellation.Token, ToMilliseconds(dueTime), ToMilliseconds(period));
			}
		}

		public void Change(double dueTime, double period)
		{
			lock (sync)
			{
				if (timer == null)
					throw new InvalidOperationException("The timer is not started.");
				timer.Change(ToMilliseconds(dueTime), ToMilliseconds(period));
			}
		}

		public Task StopAsync()
		{
			Task last;
			lock (sync)
			{
				if (timer == null)
					return Task.CompletedTask;
				timer.Dispose();
				timer = null;
				cancellation.Cancel();
				last = running;
			}

			return last.ContinueWith(_ => { }, TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>
		/// Stops without waiting for a running tick (it may be waiting for the UI thread).
		/// </summary>
		public void Stop()
		{
			StopAsync();
		}

		public void Dispose()
		{
			StopAsync();
		}

		private void Tick(object state)
		{
			var token = (CancellationToken)state;
			TaskCompletionSource<bool> tick;
			lock (sync)
			{
				if (token.IsCancellationRequested || !running.IsCompleted)
					return;
				tick = new TaskCompletionSource<bool>();
				running = tick.Task;
			}

			try
			{
				callback(token);
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				tick.SetResult(true);
			}
		}

		private static long ToMilliseconds(double seconds)
		{
			return seconds < 0 ? Timeout.Infinite : (long)(seconds * 1000);
		}
	}
}
