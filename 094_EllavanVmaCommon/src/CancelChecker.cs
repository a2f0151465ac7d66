/*
 * Links an EventWaitHandle to a CancellationTokenSource: after StartAsync, a background thread
 * waits on the handle in one-second slices and cancels the source once it is signaled. Stop only
 * clears a flag shared under a lock, and the thread sees it at the top of its next loop, so it can
 * go on waiting up to one more timeout after Stop returns. Callers watch CancellationToken to see
 * the cancellation.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Vma.Common
{
    public class CancelChecker
    {
        private readonly CancellationTokenSource _cancellationSource;
        private readonly EventWaitHandle _waitHandle;
        private volatile bool _isCancelThreadStarted;

        private readonly object _setCancelWaitHandleCs = new object();
        private readonly TimeSpan _waitTimeout = TimeSpan.FromSeconds(1);

        public CancelChecker(CancellationTokenSource cancellationSource, EventWaitHandle waitHandle)
        {
            if (cancellationSource == null)
                throw new ArgumentNullException("cancellationSource");
            if (waitHandle == null)
                throw new ArgumentNullException("waitHandle");
            _cancellationSource = cancellationSource;
            _waitHandle = waitHandle;
        }

        public CancellationToken CancellationToken
        {
            get { return _cancellationSource.Token; }
        }

        public void StartAsync()
        {
            lock (_setCancelWaitHandleCs)
            {
                // A second StartAsync while the flag is set returns without starting another
                // thread.
                if (_isCancelThreadStarted)
                    return;
                _isCancelThreadStarted = true;
                Trace.TraceInformation("SetCancelWaitHandle: cancel processing is started");
            }
            // IsBackground lets the process exit while this thread is still waiting.
            new Thread(WaitThread) { IsBackground = true, Name = "CancelChecking" }.Start();
        }

        public void Stop()
        {
            lock (_setCancelWaitHandleCs)
            {
                if (!_isCancelThreadStarted)
                    return;
                _isCancelThreadStarted = false;
                Trace.TraceInformation("SetCancelWaitHandle: cancel processing is ended");
            }
        }
        private void WaitThread()
        {
            try
            {
                // The loop ends once the source is cancelled, whether by this thread or by other
                // code.
                while (!_cancellationSource.IsCancellationRequested)
                {
                    lock (_setCancelWaitHandleCs)
                    {
                        if (!_isCancelThreadStarted)
                            break;
                    }
                    // WaitOne returns false after the one-second timeout, which sends the loop
                    // back to re-check cancellation and the started flag.
                    if (_waitHandle.WaitOne(_waitTimeout))
                    {
                        Trace.TraceInformation("SetCancelWaitHandle: cancellation is requested");
                        _cancellationSource.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception ends the thread, but the flag stays set, so a later StartAsync
                // returns at once until Stop has been called.
                Trace.TraceWarning(string.Format("SetCancelWaitHandle: unhandled exception occured when awaiting for event: {0}", ex));
            }
        }
    }
}
