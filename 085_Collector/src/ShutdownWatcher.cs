/*
 * Cancels a shared token source when a shutdown wait handle is signalled, checking from a
 * background thread. Start launches the thread only when the watcher is not already running. Stop
 * only clears the flag, so the loop notices it within one poll interval, and Stop returns without
 * waiting for the thread. The loop also ends as soon as cancellation is requested from anywhere.
 * The running flag is read and written under syncRoot.
 */
using System;
using System.Diagnostics;
using System.Threading;
using CancellationTokenSource = Ellavan.Spa.Common.CancellationTokenSource;

internal sealed class ShutdownWatcher
{
    private readonly CancellationTokenSource cancellationSource;
    private readonly EventWaitHandle shutdownEvent;
    private readonly TimeSpan pollInterval = TimeSpan.FromSeconds(1d);
    /// <summary>
    /// This flag is shared between the caller's thread and the watch thread. Both read and write it
    /// under syncRoot.
    /// </summary>
    private volatile bool isRunning = false;
    private readonly object syncRoot = new object();

    public ShutdownWatcher(CancellationTokenSource cancellationSource, EventWaitHandle shutdownEvent)
    {
        if (cancellationSource == null)
        {
            throw new ArgumentNullException(nameof(cancellationSource));
        }

        if (shutdownEvent == null)
        {
            throw new ArgumentNullException(nameof(shutdownEvent));
        }

        this.cancellationSource = cancellationSource;
        this.shutdownEvent = shutdownEvent;
    }

    public void Start()
    {
        lock (syncRoot)
        {
            if (isRunning)
            {
                return;
            }

            isRunning = true;
            Trace.TraceInformation(Constants.ShutdownWatcherStarted);
        }

        // The thread is created outside the lock. It is a background thread, so it does not keep
        // the process alive.
        var thread = new Thread(Watch)
        {
            IsBackground = true,
            Name = Constants.ShutdownWatcherThreadName
        };
        thread.Start();
    }

    public void Stop()
    {
        lock (syncRoot)
        {
            if (!isRunning)
            {
                return;
            }

            isRunning = false;
            Trace.TraceInformation(Constants.ShutdownWatcherStopped);
        }
    }

    private void Watch()
    {
        try
        {
            while (!cancellationSource.IsCancellationRequested)
            {
                lock (syncRoot)
                {
                    if (!isRunning)
                    {
                        return;
                    }
                }

                // Each wait lasts at most one second. After Cancel is called, the loop condition
                // is false and the thread exits.
                if (shutdownEvent.WaitOne(pollInterval))
                {
                    Trace.TraceInformation(Constants.ShutdownSignalReceived);
                    cancellationSource.Cancel();
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the watching and is only traced as a warning. In that case the
            // token is not cancelled.
            Trace.TraceWarning(string.Format(Constants.ShutdownWatcherFailed, ex));
        }
    }
}
