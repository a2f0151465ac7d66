/*
 * Text helpers for flattening text and pulling values out of it. CleanText turns carriage returns,
 * newlines and tabs into spaces, collapses whitespace runs, then trims characters from a resource
 * string and finally whitespace. ExtractValue searches for a key without regard to case, trying
 * several spellings of it, and returns the characters that follow it up to a stop character.
 */
using System;
using System.Text;

internal static class TextUtilities
{
  public static string CleanText(string text)
  {
    // Example: "a\r\n\tb" becomes "a   b" after the replacements, then "a b" after collapsing.
    return CollapseWhitespace(text.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ')).Trim(ResourceStrings2.GetString(-49799228).ToCharArray()).Trim();
  }

  public static string ExtractValue(string text, string key, string terminator)
  {
    string result = string.Empty;
    // A null key throws here, outside the try; a null text instead throws inside it and yields an
    // empty string.
    key = key.Replace(ResourceStrings2.GetString(-49781656), string.Empty);
    string search = key;
    try
    {
      int index = text.IndexOf(search, StringComparison.OrdinalIgnoreCase);
      // Up to four searches: the key itself, then three variants replacing one substring with
      // different alternatives; the first match wins.
      if (index == -1)
      {
        search = key.Replace(ResourceStrings2.GetString(-49800377), ResourceStrings2.GetString(-49771467));
        index = text.IndexOf(search, StringComparison.OrdinalIgnoreCase);
      }
      if (index == -1)
      {
        search = key.Replace(ResourceStrings2.GetString(-49800377), ResourceStrings2.GetString(-49771508));
        index = text.IndexOf(search, StringComparison.OrdinalIgnoreCase);
      }
      if (index == -1)
      {
        search = key.Replace(ResourceStrings2.GetString(-49800377), ResourceStrings2.GetString(-49771513));
        index = text.IndexOf(search, StringComparison.OrdinalIgnoreCase);
      }
      if (index == -1)
        return result;
      // Reading starts right after the match: a 5-character search found at index 10 starts at 15,
      // and the rest is trimmed first.
      index += search.Length;
      string rest = text.Substring(index).Trim();
      for (int i = 0; i < rest.Length; i++)
      {
        string ch = rest[i].ToString();
        if (ch == ResourceStrings2.GetString(-49771495))
          break;
        // ch is always one character, so a terminator longer than one character never stops the
        // scan.
        if (!string.IsNullOrEmpty(terminator) && ch.Equals(terminator, StringComparison.OrdinalIgnoreCase))
          break;
        if (ch != ResourceStrings2.GetString(-49797470) && ch != ResourceStrings2.GetString(-49802220) && ch != ResourceStrings2.GetString(-49801087))
          result += ch;
      }
    }
    catch
    {
    }
    return result.Trim();
  }

  /// <summary>
  /// With an empty terminator, the scan stops only at the built-in stop character or the end of the
  /// text.
  /// </summary>
  public static string ExtractValue(string text, string key)
  {
    return ExtractValue(text, key, string.Empty);
  }

  private static string CollapseWhitespace(string text)
  {
    StringBuilder builder = new StringBuilder();
    bool previousWasWhiteSpace = false;
    text = text.Trim();
    foreach (char c in text)
    {
      bool isWhiteSpace = char.IsWhiteSpace(c);
      if (!(previousWasWhiteSpace && isWhiteSpace))
      {
        builder.Append(c);
        previousWasWhiteSpace = isWhiteSpace;
      }
    }
    return builder.ToString();
  }
}
