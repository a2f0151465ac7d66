using System;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Name matching of the omit and include rules.
/// </summary>
internal static class AD_Utils
{
    /// <summary>
    /// True when the value matches the pattern ('*' any run, '?' one character, any case); an empty
    /// pattern matches every value.
    /// </summary>
    public static bool IsInWildcards(string value, string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
            return true;
        var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        return Regex.IsMatch(value ?? string.Empty, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }

    /// <summary>
    /// Takes the backslash escapes out of a name ("\\," gives ",").
    /// </summary>
    public static string UnescapeString(string value)
    {
        if (value == null)
            return null;
        var result = new StringBuilder(value.Length);
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 1 < value.Length)
                i++;
            result.Append(value[i]);
        }
        return result.ToString();
    }
}
