/*
 * Supplies current UTC and local DateTimeOffset through an interface, read fresh on each call.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class DateTimeOffsetProvider : IDateTimeOffsetProvider
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;

        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
