/*
 * Supplies current UTC and local DateTime values through an injectable interface.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime UtcNow => DateTime.UtcNow;

        public DateTime Now => DateTime.Now;
    }
}
