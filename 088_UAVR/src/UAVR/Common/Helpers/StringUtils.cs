/*
 * Encodes chosen characters as a caret followed by the four uppercase hex digits of the char code,
 * and decodes such sequences back. EscapeString can append to a caller's StringBuilder or build a
 * new string. UnescapeString treats every caret as the start of a code, whether or not it came
 * from escaping.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace UAVR.Common.Helpers
{
    public static class StringUtils
    {
        public static StringBuilder EscapeString(StringBuilder retval, string str, string reservedChars)
        {
            // A null str leaves the builder unchanged; reservedChars is searched once per
            // character.
            if (str == null)
            {
                return retval;
            }

            var length = str.Length;
            for (var i = 0; i < length; i++)
            {
                var ch = str[i];
                if (reservedChars.Contains(ch.ToString()))
                {
                    retval.Append('^');
                    // X4 gives four zero-padded hex digits, so ';' (59) becomes ^003B.
                    var encodedChar = string.Format(@"{0:X4}", (int)ch);
                    encodedChar = encodedChar.Replace(' ', '0');
                    retval.Append(encodedChar);
                }
                else
                {
                    retval.Append(ch);
                }
            }

            return retval;
        }

        public static string EscapeString(string str, string reservedChars)
        {
            // The 30 extra characters of capacity leave room for some escapes, since each escaped
            // character adds four characters.
            var retval = new StringBuilder(str.Length + 30);
            return EscapeString(retval, str, reservedChars).ToString();
        }

        public static string UnescapeString(string str)
        {
            var retval = new StringBuilder(str.Length);

            for (var i = 0; i < str.Length; i++)
            {
                if (str[i] == '^')
                {
                    // Needs four characters after the caret. A caret closer to the end is dropped,
                    // and the characters after it are still copied, so a trailing ^00 becomes 00.
                    if (i + 4 < str.Length)
                    {
                        var codedChar = str.Substring(i + 1, 4);
                        // Points at the last hex digit, so the loop's i++ moves past the whole
                        // five-character sequence.
                        var StartFrom = i + 4;

                        var resN = 0;
                        var resChar = string.Empty;

                        // If the group is not hex, or is a surrogate code such as D800 that
                        // ConvertFromUtf32 rejects, resChar stays empty and the sequence vanishes
                        // from the output; ^0041 decodes to A.
                        if (int.TryParse(codedChar, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out resN))
                        {
                            try
                            {
                                resChar = char.ConvertFromUtf32(resN);
                            }
                            catch (ArgumentOutOfRangeException aoore)
                            {
                                Debug.WriteLine(aoore.Message);
                            }
                        }

                        i = StartFrom;
                        retval.Append(resChar);
                    }
                }
                else
                {
                    retval.Append(str[i]);
                }
            }

            return retval.ToString();
        }
    }
}
