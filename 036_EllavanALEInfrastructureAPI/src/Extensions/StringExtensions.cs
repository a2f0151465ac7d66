/*
 * String helpers for case-insensitive comparison and regex matching, culture-aware formatting,
 * fixed date formats, simple English pluralisation, space stripping and SHA-256 hex hashing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ellavan.ALE.Infrastructure.API.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The comparison is ordinal and ignores case, so two nulls count as equal and null never
        /// equals a non-null string.
        /// </summary>
        public static bool IsEqual(this string first, string second) => string.Compare(first, second, StringComparison.OrdinalIgnoreCase) == 0;

        /// <summary>
        /// False when either argument is null; the pattern is a case-insensitive regular
        /// expression, so an empty one matches any non-null source.
        /// </summary>
        public static bool Match(this string sourceString, string substring) =>
            substring != null
            && sourceString != null
            && System.Text.RegularExpressions.Regex.IsMatch(sourceString, substring, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public static string AsFormat(this string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);

        /// <summary>
        /// The value is converted to local time first; a value of unspecified kind is treated as
        /// UTC, so the printed day can shift.
        /// </summary>
        public static string ToAleFormat(this DateTime dateTime) => dateTime.ToLocalTime().ToString("dd MMM yyyy");

        public static string ToAleFormat<T>(this IEnumerable<T> items) => string.Join(", ", items.Select(x => x.ToString()));

        public static string ToExplorerFriendlyFormat(this DateTime dateTime) => dateTime.ToString("MM/dd/yyyy h:mm:ss.fff tt");

        /// <summary>
        /// Throws for null or blank words, single characters, words containing a space, or words
        /// not starting with a letter; a count of 1 keeps the word, and any other count, including
        /// 0, makes it plural.
        /// </summary>
        public static string MakePluralIfRequired(this string word, int number)
        {
            if (string.IsNullOrWhiteSpace(word) || word.Length < 2 || word.Contains(' ') || !char.IsLetter(word.First()))
                throw new ArgumentException("Expected simple noun to make plural");

            if (number == 1) return word;

            // Endings are checked in this order and are case-sensitive, so "box" gives "boxes",
            // "city" gives "cities", "knife" gives "knives", and any other word just gains "s".
            if (word.EndsWith("s") || word.EndsWith("x") || word.EndsWith("ch") || word.EndsWith("sh") || word.EndsWith("z") || word.EndsWith("soliloquy"))
                return word + "es";

            if (word.EndsWith("y"))
                return word.Substring(0, word.Length - 1) + "ies";

            if (word.EndsWith("ly"))
                return word.Substring(0, word.Length - 2) + "ies";

            if (word.EndsWith("fe") && word.Length > 3)
                return word.Substring(0, word.Length - 1) + "ves";

            return word + "s";
        }

        public static string WithoutSpaces(this string instance)
        {
            return instance.Replace(" ", string.Empty);
        }

        public static string SHA256Hashed(this string instance)
        {
            string hashString;
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(instance));
                // Each byte of the UTF-8 input's hash becomes two lowercase hex digits, giving a
                // 64-character string.
                hashString = bytes.Aggregate(new StringBuilder(), (x, y) => x.Append(y.ToString("x2"))).ToString();
            }

            return hashString;
        }
    }
}
