/*
 * Builds absolute expiration policies whose deadline is the current UTC time plus a period fixed
 * when the factory is made. The same object serves callers asking for the concrete policy type and
 * callers asking only for IExpirationPolicy, and both paths go through CreateCore.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class AbsoluteExpirationPolicyFactory : ICreationPolicy<AbsoluteExpirationPolicy>, ICreationPolicy<IExpirationPolicy>
    {
        private readonly TimeSpan expirePeriod;
        private readonly IDateTimeOffsetProvider timeProvider;

        public AbsoluteExpirationPolicyFactory(TimeSpan expirePeriod) : this(expirePeriod, new DateTimeOffsetProvider())
        {
            this.expirePeriod = expirePeriod;
        }

        public AbsoluteExpirationPolicyFactory(TimeSpan expirePeriod, IDateTimeOffsetProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException("timeProvider");
            }

            this.timeProvider = timeProvider;
            this.expirePeriod = expirePeriod;
        }

        /// <summary>
        /// The deadline is taken at call time, so a 10-minute period used at 12:00 UTC yields
        /// 12:10; a period that pushes past DateTimeOffset.MaxValue makes Add throw.
        /// </summary>
        public AbsoluteExpirationPolicy Create(TimeSpan expirePeriodSource)
        {
            return new AbsoluteExpirationPolicy(timeProvider.UtcNow.Add(expirePeriodSource))
            {
            };
        }

        /// <summary>
        /// Uses the same now-plus-period arithmetic for callers that only need the timestamp; a
        /// null provider throws.
        /// </summary>
        public static DateTimeOffset GetAbsoluteExpirationTime(TimeSpan expirePeriod, IDateTimeOffsetProvider provider)
        {
            if(provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            return provider.UtcNow.Add(expirePeriod);
        }

        public AbsoluteExpirationPolicy Create()
        {
            return CreateCore();
        }

        IExpirationPolicy ICreationPolicy<IExpirationPolicy>.Create()
        {
            return CreateCore();
        }

        private AbsoluteExpirationPolicy CreateCore()
        {
            return this.Create(this.expirePeriod);
        }
    }
}
