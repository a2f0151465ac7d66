using System;
using System.Globalization;

namespace Ellavan.SQLA.Common.Utils
{
    /// <summary>
    /// The text form of the times stored with collected changes.
    /// </summary>
    public static class Repository_Utils
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static string DateTimeToString(DateTime time)
        {
            return time.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the stored form, else any invariant date text; DateTime.MinValue when neither fits.
        /// </summary>
        public static DateTime ParseDateTime(string text)
        {
            DateTime time;
            if (DateTime.TryParseExact(text, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ||
                DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return time;
            return DateTime.MinValue;
        }
    }
}
