/*
 * Starts a background thread on construction that calls the signal's SignalAlive right away and
 * then every 60 seconds until Dispose sets a flag. Because the flag is only checked after each
 * sleep, stopping can take up to a minute.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace EllaVan.CommonHelper
{
    public class InterProcessWatchdog : IDisposable
    {
        readonly IWatchdogSignal _watchdogSignal;
        /// <summary>
        /// Volatile so the background loop sees the write made by Dispose on another thread.
        /// </summary>
        volatile bool _isMustBeClosed;

        public InterProcessWatchdog(IWatchdogSignal watchdogSignal)
        {
            _watchdogSignal = watchdogSignal;
            new Thread(SignalAliveCycle) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _isMustBeClosed = true;
        }

        private void SignalAlive()
        {
            _watchdogSignal.SignalAlive();
        }

        private void SignalAliveCycle()
        {
            try
            {
                while (!_isMustBeClosed)
                {
                    SignalAlive();
                    Thread.Sleep(60000);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the signal ends the loop for good; the thread is not
                // restarted.
                Trace.TraceError($"InterProcessWatchdog: SignalAliveCycle failed with '{ex}'");
            }
        }
    }
}
