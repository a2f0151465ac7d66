using System;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// A clock stopped at the given time, so every item made in one run carries the same stamp.
    /// </summary>
    public class FixedDateTimeProvider : IDateTimeProvider
    {
        private readonly DateTime now;

        public FixedDateTimeProvider(DateTime now)
        {
            this.now = now;
        }

        public DateTime Now
        {
            get { return now; }
        }

        public DateTime UtcNow
        {
            get { return now.ToUniversalTime(); }
        }
    }
}
