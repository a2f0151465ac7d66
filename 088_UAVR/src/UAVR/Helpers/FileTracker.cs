using System;
using System.Threading;
using UAVR.Common;

namespace UAVR.Helpers
{
    /// <summary>
    /// Raises Check once per recheck interval from Start until Stop; a failing handler is logged
    /// and the next interval still comes.
    /// </summary>
    public class FileTracker
    {
        private readonly ILogger _logger;
        private readonly TimeSpan _forceRecheckInterval;
        private Timer _timer;

        public FileTracker(ILogger logger, TimeSpan forceRecheckInterval)
        {
            _logger = logger;
            _forceRecheckInterval = forceRecheckInterval;
        }

        public event Action Check;

        public void Start()
        {
            Stop();
            _timer = new Timer(OnTimer, null, _forceRecheckInterval, _forceRecheckInterval);
        }

        public void Stop()
        {
            Interlocked.Exchange(ref _timer, null)?.Dispose();
        }

        private void OnTimer(object state)
        {
            try
            {
                Check?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Error("Configuration check has failed", ex);
            }
        }
    }
}
