/*
 * Parses a logon ID given as hexadecimal text, optionally wrapped in parentheses, into a long; a
 * comma-separated text is read as a high part and a low part.
 */
using System.Globalization;
using System.Linq;

internal static class LogonIdParser
{
  public static long ParseLogonId(string value)
  {
    string trimmed = value.Trim('(', ')');
    if (trimmed.Contains<char>(','))
    {
      string[] parts = trimmed.Split(',');
      if (parts.Length == 1)
        return long.Parse(LogonIdParser.StripPrefix(parts[0]), NumberStyles.HexNumber);
      if (parts.Length == 2)
      {
        ulong high = ulong.Parse(LogonIdParser.StripPrefix(parts[0]), NumberStyles.HexNumber);
        uint low = uint.Parse(LogonIdParser.StripPrefix(parts[1]), NumberStyles.HexNumber);
        // The high part is shifted left 32 bits and ORed with the low part, e.g. parts "1" and "2"
        // give 4294967298.
        return (long) (high << 32 | (ulong) low);
      }
    }
    return long.Parse(LogonIdParser.StripPrefix(trimmed), NumberStyles.HexNumber);
  }

  private static string StripPrefix(string value)
  {
    string trimmed = value.Trim();
    // When the trimmed text starts with the table prefix, the first two characters are dropped
    // before hex parsing.
    if (trimmed.StartsWith(StringTable.lo(342293309)))
      return trimmed.Substring(2);
    return trimmed;
  }
}
