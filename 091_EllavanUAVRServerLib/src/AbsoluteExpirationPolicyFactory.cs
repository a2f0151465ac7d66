using System;

namespace Ellavan.UAVR.ServerLib
{
    /// <summary>
    /// Absolute expiration policy factory
    /// </summary>
    public class AbsoluteExpirationPolicyFactory : ICreationPolicy<AbsoluteExpirationPolicy>, ICreationPolicy<IExpirationPolicy>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expirePeriod">Expiration time span</param>
        public AbsoluteExpirationPolicyFactory(TimeSpan expirePeriod) : this(expirePeriod, new DateTimeOffsetProvider())
        {
            // Repeats the assignment already made by the chained constructor; the value is the
            // same.
            _period = expirePeriod;
        }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="expirePeriod">Expiration time span</param>
        /// <param name="timeProvider">Time provider</param>
		public AbsoluteExpirationPolicyFactory(TimeSpan expirePeriod, IDateTimeOffsetProvider timeProvider)
        {
            if (null == timeProvider)
                throw new ArgumentNullException(nameof(timeProvider));
            _timeProvider = timeProvider;
            _period = expirePeriod;
        }

        /// <summary>
        /// Create policy
        /// </summary>
        /// <param name="expirePeriod">Expiration time span</param>
        /// <returns>Policy</returns>
        public AbsoluteExpirationPolicy Create(TimeSpan expirePeriod) { return new AbsoluteExpirationPolicy(_timeProvider.UtcNow.Add(expirePeriod), _timeProvider); }

        /// <summary>
        /// Get expiration time
        /// </summary>
        /// <param name="expirePeriod">Period</param>
        /// <param name="provider">Time provider</param>
        /// <returns>Exprired time</returns>
        public static DateTimeOffset GetAbsoluteExpirationTime(TimeSpan expirePeriod, IDateTimeOffsetProvider provider)
        {
            if (null == provider)
                throw new ArgumentNullException(nameof(provider));
            // Adding a period that passes DateTimeOffset.MaxValue or MinValue throws
            // ArgumentOutOfRangeException.
            return provider.UtcNow.Add(expirePeriod);
        }
        /// <summary>
        /// Create policy with given parameters
        /// </summary>
        /// <returns>Policy instance</returns>
		public AbsoluteExpirationPolicy Create() { return Create(_period); }
		/// <summary>
		/// Explicit implementation so callers wanting an IExpirationPolicy get the same
		/// fixed-period policy.
		/// </summary>
		IExpirationPolicy ICreationPolicy<IExpirationPolicy>.Create() { return Create(_period); }

        private readonly TimeSpan _period;
        private readonly IDateTimeOffsetProvider _timeProvider;
    }
}
