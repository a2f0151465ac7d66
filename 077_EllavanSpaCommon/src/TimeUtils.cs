/*
 * Date and time helpers: time remaining until midnight or until a given time of day, the minimum
 * and maximum of two values, comparisons that convert both sides to UTC first, and conversion to
 * and from one fixed ISO-style text format.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public static class TimeUtils
    {
        private static readonly DateTimeUtcComparer dateTimeUtcComparer = new DateTimeUtcComparer();
        private const string isoFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private static readonly string[] formats = new[] { isoFormat };

        public static TimeSpan GetRemainingTimeToMidnight()
        {
            return GetRemainingTimeToMidnight(DateTime.Now);
        }

        public static TimeSpan GetRemainingTimeToMidnight(DateTime currentTime)
        {
            // At 18:30 this gives 5:30. Exactly at midnight TimeOfDay is zero, so the result is a
            // full 24 hours.
            return new TimeSpan(24, 0, 0) - currentTime.TimeOfDay;
        }

        public static TimeSpan GetRemainingTime(TimeSpan timeAfterMidnight)
        {
            return GetRemainingTime(DateTime.Now, timeAfterMidnight);
        }

        public static TimeSpan GetRemainingTime(DateTime currentTime, TimeSpan timeAfterMidnight)
        {
            // If the target time of day is still ahead today, the difference is returned;
            // otherwise tomorrow's occurrence is used. With a target of 02:00 at 23:00, the result
            // is 1:00 + 2:00 = 3:00. A target equal to the current time of day gives 24 hours.
            return timeAfterMidnight > currentTime.TimeOfDay
                ? timeAfterMidnight - currentTime.TimeOfDay
                : GetRemainingTimeToMidnight(currentTime) + timeAfterMidnight;
        }

        public static DateTime Max(DateTime first, DateTime second)
        {
            // Compares ticks only, without regard to Kind, unlike Equals and Compare below, which
            // convert to UTC first.
            return first > second ? first : second;
        }

        public static TimeSpan Min(TimeSpan first, TimeSpan second)
        {
            return first < second ? first : second;
        }

        public static TimeSpan Max(TimeSpan first, TimeSpan second)
        {
            return first > second ? first : second;
        }

        public static DateTime Min(DateTime first, DateTime second)
        {
            return first < second ? first : second;
        }

        public static bool Equals(DateTime first, DateTime second)
        {
            return dateTimeUtcComparer.Equals(first, second);
        }

        public static int Compare(DateTime first, DateTime second)
        {
            return first.ToUniversalTime().CompareTo(second.ToUniversalTime());
        }

        public static DateTime ParseFromIsoFormat(string dateTime)
        {
            DateTime result;
            // Only the single exact format is accepted. A null provider means the current
            // culture's formatting information is used.
            if (DateTime.TryParseExact(
                    dateTime,
                    TimeUtils.formats,
                    null,
                    DateTimeStyles.None,
                    out result))
            {
                return result;
            }

            // Input that cannot be parsed, including null, raises ArgumentException with the input
            // as its message.
            throw new ArgumentException(dateTime);
        }

        public static string ToIsoFormat(DateTime dateTime)
        {
            // The value is formatted as it stands; ToUniversalTime is not called first.
            return dateTime.ToString(TimeUtils.isoFormat, CultureInfo.InvariantCulture);
        }
    }

    public class DateTimeUtcComparer : IEqualityComparer<DateTime>
    {
        public bool Equals(DateTime x, DateTime y)
        {
            return x.ToUniversalTime() == y.ToUniversalTime();
        }

        /// <summary>
        /// Hashing uses the same UTC conversion as Equals, so values that are equal under this
        /// comparer get the same hash.
        /// </summary>
        public int GetHashCode(DateTime obj)
        {
            return obj.ToUniversalTime().GetHashCode();
        }
    }
}
