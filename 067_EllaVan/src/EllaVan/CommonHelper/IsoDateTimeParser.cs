/*
 * Parses and formats timestamps in the single fixed pattern held in IsoFormat.
 */
using System;
using System.Globalization;

namespace EllaVan.CommonHelper
{
    public static class IsoDateTimeParser
    {
        public const string IsoFormat = "yyyy-MM-ddTHH:mm:ssZ";

        static readonly string[] Formats =
        {
            IsoFormat
        };

        public static DateTime Parse(string dateTime)
        {
            DateTime parsedDateTime;

            if (DateTime.TryParseExact(dateTime, Formats, null, DateTimeStyles.None, out parsedDateTime))
            {
                return parsedDateTime;
            }

            // A null or non-matching input ends here, because TryParseExact returns false, and the
            // rejected text becomes the exception message.
            throw new ArgumentException(dateTime);
        }

        public static string ToString(DateTime dateTime)
        {
            // Uses the invariant culture so the output does not depend on the thread's culture.
            return dateTime.ToString(IsoFormat, CultureInfo.InvariantCulture);
        }
    }
}
