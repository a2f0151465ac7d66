using System.Text;

namespace Ellavan.ADA.Common.Utils
{
    /// <summary>
    /// Directory names and values as the change records keep them: special characters escaped with
    /// a backslash, either themselves ("\,") or as two hex digits ("\2C", as in distinguished names).
    /// </summary>
    public static class CharacterEscaper
    {
        public static string UnescapeString(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOf('\\') < 0)
            {
                return value;
            }

            var result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    int code;
                    if (i + 2 < value.Length && int.TryParse(value.Substring(i + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out code))
                    {
                        result.Append((char)code);
                        i += 2;
                    }
                    else
                    {
                        result.Append(value[++i]);
                    }
                }
                else
                {
                    result.Append(value[i]);
                }
            }
            return result.ToString();
        }
    }
}
