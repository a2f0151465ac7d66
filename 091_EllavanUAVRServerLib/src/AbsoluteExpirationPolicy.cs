using System;

namespace Ellavan.UAVR.ServerLib
{
    /// <summary>
    /// Absolute expiration policy
    /// </summary>
    public class AbsoluteExpirationPolicy : IExpirationPolicy
    {
        /// <summary>
        /// Infinite expiration time
        /// </summary>
        public static readonly DateTimeOffset InfiniteAbsoluteExpiration = DateTimeOffset.MaxValue;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expireTime">Expiration time</param>
        /// <param name="timeProvider">Time provider</param>
        public AbsoluteExpirationPolicy(DateTimeOffset expireTime, IDateTimeOffsetProvider timeProvider)
        {
            // The provider is kept because IsExpired compares against its time on every read, not
            // at construction.
            if (null == timeProvider)
                throw new ArgumentNullException(nameof(timeProvider));            
            _timeProvider = timeProvider;
            ExpireTime = expireTime;
        }
        /// <summary>
        /// Expiration time
        /// </summary>
        public DateTimeOffset ExpireTime { get => _expireTime; set => _expireTime = value; }
        /// <summary>
        /// Expired?
        /// </summary>
        public bool IsExpired => ExpireTime < _timeProvider.UtcNow;

        private DateTimeOffset _expireTime;
        private readonly IDateTimeOffsetProvider _timeProvider;
    }
}
