/*
 * Helpers that detect wildcard characters and turn wildcard text into SQL LIKE patterns.
 */
using System.Linq;

static class LikePatternExtensions
{
    public static bool HasWildcard(this string value)
    {
        return value.Any(c => c == '?' || c == '*' || c == '%' || c == '_');
    }

    /// <summary>
    /// Escapes backslash first, then literal % and _, and only then maps ? to _ and * to %. For
    /// example, a_b* becomes a\_b%.
    /// </summary>
    public static string ToLikePattern(string text)
    {
        return text
            .Replace(@"\", @"\\")
            .Replace("%", @"\%")
            .Replace("_", @"\_")
            .Replace('?', '_')
            .Replace('*', '%');
    }
}
