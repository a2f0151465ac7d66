/*
 * Tracks a restartable timeout that also serves as an expiration policy. The start time is kept as
 * a UTC file-time long and is read and written through the threading model's atomic operations,
 * with zero meaning stopped. Restart stamps the current time and Stop clears it.
 */
using System;
using System.Globalization;
using Common.Logging;

namespace Ellavan.Spa.Common
{
    public class TimeoutHelper<TThreadingModel> : ITimeoutProvider, IExpirationPolicy 
        where TThreadingModel : IThreadingModel, new()
    {
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public TimeoutHelper(TimeSpan expiredPeriod) : this(expiredPeriod, new DateTimeProvider())
        {
        }

        public TimeoutHelper(TimeSpan expiredPeriod, IDateTimeProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException("timeProvider");
            }

            this.threadingModel = new TThreadingModel();
            this.expiredPeriod = expiredPeriod;
            this.timeProvider = timeProvider;
        }

        public bool IsExpired
        {
            get
            {
                return this.IsTimeoutReached;
            }
        }

        public bool IsTimeoutReached
        {
            get
            {
                var startTimeLocal = threadingModel.AtomicRead(ref startTime);
                // Zero means never started or stopped, which counts as timed out, so a new
                // instance reports IsTimeoutReached until Restart is called.
                if (startTimeLocal == 0)
                {
                    return true;
                }
                
                // The comparison is strictly greater: with a 30-second period restarted at
                // 12:00:00, the check is false at 12:00:30 and true just after it.
                return (this.timeProvider.UtcNow - DateTime.FromFileTimeUtc(startTimeLocal)) > expiredPeriod;
            }
        }

        public void Restart()
        {
            var currentTime = this.GetCurrentTime();
            logger.DebugFormat(CultureInfo.InvariantCulture, "Restart timeout. Initial value {0}", DateTime.FromFileTimeUtc(currentTime));
            this.threadingModel.AtomicAssign(ref this.startTime, currentTime);
        }

        public void Stop()
        {
            this.threadingModel.AtomicAssign(ref this.startTime, 0);
        }

        private long GetCurrentTime()
        {
            // File time is positive for any time after the start of 1601, which keeps zero free as
            // the stopped marker.
            return this.timeProvider.UtcNow.ToFileTimeUtc();
        }

        private long startTime = 0;
        private readonly IThreadingModel threadingModel;
        private readonly IDateTimeProvider timeProvider;
        private readonly TimeSpan expiredPeriod;
    }

}
