/*
 * Converts DateTime values to and from 32-bit seconds since 1970 and to and from fixed string
 * formats (underscore-separated timestamps and an ISO 8601 form), and tests whether two intervals
 * overlap. The second-count conversions go through Windows file time: they shift by the
 * 1601-to-1970 offset in 100-nanosecond ticks and scale by ticks per second. Most string output is
 * converted to UTC first; DateTimeToUnderscoreString formats the value exactly as given.
 */
using System;

namespace SCMLib.StateInTime.Library.Common
{
    public static partial class DateTimeFunctions
    {
        public const string UnderscoreDateTimeFormat = "yyyy_MM_dd_HH_mm_ss"; // example: 2019_02_10_15_55_10
        public const string Iso8601StringFormat = "yyyy-MM-ddTHH:mm:ssK"; // example: 2019-02-10T15:55:10Z
        public const string FullUnderscoreDateTimeFormat = "yyyy_MM_dd_HH_mm_ss_fffff"; // example: 2019_02_10_15_55_10_12345
        public static readonly DateTime Win32FileTimeMinValue = new DateTime(1601, 1, 1);

        private const long FileTimeOffsetFrom1601To1970 = 116444736000000000L;
        private const long TicksPerSecond = 10000000L;

        // from 1970
        public static uint TimeToDWORD(DateTime dt)
        {
            // ToFileTimeUtc converts a local value to UTC first and integer division drops
            // fractional seconds; e.g. 1970-01-01 00:00:10.7 UTC gives (offset + 107000000 -
            // offset) / 10000000 = 10. In the default unchecked context, values outside 1970 to
            // 2106 wrap when cast to uint.
            long time = (dt.ToFileTimeUtc() - FileTimeOffsetFrom1601To1970) / TicksPerSecond;
            return (uint)time;
        }

        public static DateTime DWORDToTime(uint time)
        {
            // The uint is widened to long before multiplying, so the product cannot overflow; the
            // result has DateTimeKind.Utc.
            return DateTime.FromFileTimeUtc(time * TicksPerSecond + FileTimeOffsetFrom1601To1970);
        }

        public static string DateTimeToUtcUnderscoreString(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(UnderscoreDateTimeFormat);
        }

        public static string DateTimeToUnderscoreString(DateTime dateTime)
        {
            return dateTime.ToString(UnderscoreDateTimeFormat);
        }

        public static DateTime UtcUnderscoreStringToDateTime(string dateTime)
        {
            // Parsing uses the current culture (null provider) and throws FormatException on a
            // mismatch; SpecifyKind only labels the result as UTC and does not shift its clock
            // value.
            return DateTime.SpecifyKind(DateTime.ParseExact(dateTime, DateTimeFunctions.UnderscoreDateTimeFormat, null), DateTimeKind.Utc);
        }

        public static string DateTimeToUtcFullUnderscoreString(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(FullUnderscoreDateTimeFormat);
        }

        public static string DateTimeToIso8601String(this DateTime dateTime)
        {
            // After ToUniversalTime the K specifier writes "Z", so output always ends in Z.
            return dateTime.ToUniversalTime().ToString(Iso8601StringFormat);
        }

        public static bool TryParceIso8601String(string value, out DateTime result)
        {
            string[] formats = { Iso8601StringFormat };
            // On success the parsed value is normalised to UTC; on failure result is set to
            // DateTime.MinValue and false is returned.
            if (DateTime.TryParseExact(value, formats, null, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
            {
                result = parsedDate.ToUniversalTime();
                return true;
            }
            result = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// True when the two intervals overlap, endpoints included: the second starts inside the
        /// first, ends inside it, or spans it. E.g. [10,20] and [5,10]: end2 = 10 lies in [10,20],
        /// so true.
        /// </summary>
        public static bool IsInRange(DateTime start1, DateTime end1, DateTime start2, DateTime end2)
        {
            if (start2 >= start1 && start2 <= end1)
                return true;

            if (end2 >= start1 && end2 <= end1)
                return true;

            if (start2 <= start1 && end2 >= end1)
                return true;

            return false;
        }
    }
}
