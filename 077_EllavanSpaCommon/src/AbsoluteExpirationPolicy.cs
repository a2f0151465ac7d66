/*
 * Marks an item expired once a fixed point in time has passed, reading the current UTC time from a
 * replaceable provider.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class AbsoluteExpirationPolicy : IExpirationPolicy
    {
        /// <summary>
        /// DateTimeOffset.MaxValue can never be earlier than the current time, so a policy holding
        /// it never reports expiry.
        /// </summary>
        public static readonly DateTimeOffset InfiniteAbsoluteExpiration = DateTimeOffset.MaxValue;

        public AbsoluteExpirationPolicy(DateTimeOffset expireTime) : this(expireTime, new DateTimeOffsetProvider())
        {
        }

        public AbsoluteExpirationPolicy(DateTimeOffset expireTime, IDateTimeOffsetProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException("timeProvider");
            }

            this.timeProvider = timeProvider;
            this.ExpireTime = expireTime;
        }

        public DateTimeOffset ExpireTime { get; set; }

        public bool IsExpired
        {
            get
            {
                // The comparison is strict: at the exact ExpireTime instant the item still counts
                // as live.
                return this.ExpireTime < this.timeProvider.UtcNow;
            }
        }

        private readonly IDateTimeOffsetProvider timeProvider;
    }
}
