using System;
using System.Globalization;

namespace Ellavan.Spa.Common
{
	public static class DateTimeHelper
	{
		private const string Format = "yyyyMMddHHmm";
		private static string ZoneFormat = "UTC zzzz";

		private static DateTimeStyles Styles { get; } = DateTimeStyles.AssumeUniversal;
		private static CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en-US");
		private static IFormatProvider FormatProvider { get; } = CultureInfo.InvariantCulture.DateTimeFormat;

		/// <summary>
		/// Unspecified and Local kinds are both treated as local time by ToUniversalTime.
		/// </summary>
		public static long ConvertToUtcTicks(DateTime dateTime)
		{
			return dateTime.Kind == DateTimeKind.Utc ? dateTime.Ticks : dateTime.ToUniversalTime().Ticks;
		}

		public static DateTime ConvertFromUtcTicks(long ticks)
		{
			return new DateTime(ticks, DateTimeKind.Utc);
		}

		/// <summary>
		/// Text meant for display only; it is not read back by the parse methods here.
		/// </summary>
		public static string GetDateTimeWithTimeZoneString(DateTime dateTime)
		{
			return $"{dateTime.ToString(DefaultCulture)} ({dateTime.ToString(ZoneFormat)})";
		}

		/// <summary>
		/// Minute precision: seconds and below are dropped, e.g. 2020-01-02 03:04:59 UTC gives
		/// "202001020304".
		/// </summary>
		public static string ConvertToUniversalTimeZoneString(DateTime dateTime)
		{
			// ToUniversalTime is used to reflect the convention established by the framework that Utc format should be used.
			return dateTime.ToUniversalTime().ToString(Format, FormatProvider);
		}

		/// <summary>
		/// AssumeUniversal makes the parsed value local-kind, so ToUniversalTime converts it back
		/// to the UTC time written in the string.
		/// </summary>
		public static bool TryConvertFromUniversalTimeZoneString(string name, out DateTime dateTime)
		{
			var result = DateTime.TryParseExact(name, Format, FormatProvider, Styles, out dateTime);
			// On failure the out value is DateTime.MinValue converted, so callers must check the
			// return value.
			dateTime = dateTime.ToUniversalTime(); // Breaking Kind == DateTimeKind.Unspecified.
			return result;
		}

		public static DateTime ConvertFromUniversalTimeZoneString(string name)
		{
			// ToUniversalTime is used to reflect the convention established by the framework that Utc format should be used for Unspecified DateTimes.
			return DateTime.ParseExact(name, Format, FormatProvider, Styles).ToUniversalTime();
		}
	}
}
