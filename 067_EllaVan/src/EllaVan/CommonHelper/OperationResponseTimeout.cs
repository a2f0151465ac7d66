/*
 * Runs a callback when an operation stays unanswered for a set period: Start arms a lazily created
 * timer, Stop disarms it, and Dispose releases it. The timer repeats with the same period, so the
 * callback fires again every period until Stop is called.
 */
using System;
using System.Threading;

namespace EllaVan.CommonHelper
{
    public class OperationResponseTimeout : IDisposable
    {
        private Timer _responseTimer;
        private TimeSpan _responseTimeout = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Minus one millisecond is the infinite value that disables a System.Threading.Timer.
        /// </summary>
        private readonly TimeSpan _timeoutDisablerTimeSpan = TimeSpan.FromMilliseconds(-1);
        private volatile bool _isStopped;
        private Action _timeout;

        public OperationResponseTimeout(Action timeout)
        {
            _timeout = timeout;
        }
        private Action Timeout => _timeout;
        public void Start()
        {
            _isStopped = false;
            TimerHelper.Change(_responseTimeout, _responseTimeout);
        }

        public void Stop()
        {
            // The flag is set before disarming so a callback already queued on the thread pool
            // returns without acting.
            _isStopped = true;
            TimerHelper.Change(_timeoutDisablerTimeSpan, _timeoutDisablerTimeSpan);
        }


        public TimeSpan TimeoutPeriod
        {
            get => _responseTimeout;
            set => _responseTimeout = value;
        }

        public void Dispose()
        {
            if (_responseTimer != null)
            {
                _responseTimer.Dispose();
            }
        }

        private void OnTimerCallback(OperationResponseTimeout self)
        {
            if (_isStopped)
                return;

            self.Timeout();
        }

        private Timer TimerHelper => _responseTimer ?? (_responseTimer = new Timer(OnTimerCallback, this, _timeoutDisablerTimeSpan, _timeoutDisablerTimeSpan));
        private void OnTimerCallback(object state)
        {
            var self = state as OperationResponseTimeout;
            OnTimerCallback(self);
        }
    }
}
