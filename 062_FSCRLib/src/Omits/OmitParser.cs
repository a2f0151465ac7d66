/*
 * Splits an omit line into comma-separated columns and turns each column that allows wildcards
 * into an anchored regular expression pattern. The caller's IColumnBehavior decides, per column,
 * whether wildcards apply and whether an empty column still gets anchors. Backslash escapes let a
 * column hold a literal comma, backslash, asterisk or question mark, or any character written as
 * \x plus four hex digits. ParseObjectPath and ParseEventLogServer are simpler splitters that do
 * no \x handling and add no anchors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Management;
using System.Globalization;

namespace FSCRLib.Omits
{
    public class OmitParser
    {
        /// <summary>
        /// Returns one string per column, so n unescaped commas give n+1 entries. With wildcards on
        /// every column, "srv*,a?b" gives "^srv.*$" and "^a.b$". Any character without a wildcard
        /// meaning goes through Regex.Escape, so a dot in the input matches only a dot.
        /// </summary>
        internal IList<string> ParseInput(string input, IColumnBehavior behavior)
        {
            List<string> lst = new List<string>();
            StringBuilder sb = new StringBuilder();
            // The behavior is asked with the index of the column being built, which equals the
            // number of columns already finished.
            bool wild = behavior.SupportWildcards(0);
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                switch (c)
                {
                    case ',':
                        // When ParseEmptyString allows it, an empty wildcard column becomes "^$",
                        // matching only an empty value; otherwise it stays an empty string, which
                        // as a regex matches anything.
                        if (wild && (sb.Length != 0 || behavior.ParseEmptyString(lst.Count)))
                        {
                            lst.Add("^" + sb.ToString() + "$");
                        }
                        else
                        {
                            lst.Add(sb.ToString());
                        }
                        sb.Length = 0;
                        wild = behavior.SupportWildcards(lst.Count);
                        break;
                    case '?':
                        if (wild)
                        {
                            sb.Append(".");
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                    case '*':
                        if (wild)
                        {
                            sb.Append(".*");
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                    case '\\':
                        // A backslash at the very end of the line is silently dropped.
                        if (++i < input.Length)
                        {
                            c = input[i];
                            if (c == 'x')
                            {
                                // Reads exactly the next four characters as hex. If fewer than
                                // four remain, or they are not hex digits, Substring or uint.Parse
                                // throws, and the calling ReadLines reports the line. Example:
                                // \x0041 yields 'A'.
                                c = (char)uint.Parse(input.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier);
                                i += 4;
                            }
                            else if ("\\*?,".IndexOf(c) < 0)
                            {
                                throw new ArgumentException(string.Format(Properties.Resources.OmitLineInvalidEscapeSequence, "\\" + c.ToString()));
                            }
                            if (wild)
                            {
                                // An escaped character is always literal, so in a wildcard column
                                // \* becomes an escaped asterisk rather than .*.
                                sb.Append(Regex.Escape(c.ToString()));
                            }
                            else
                            {
                                sb.Append(c);
                            }
                        }
                        break;
                    default:
                        if (wild)
                        {
                            sb.Append(Regex.Escape(c.ToString()));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            // Closes the last column, since no trailing comma ends it; an empty line still yields
            // one column.
            if (wild && (sb.Length != 0 || behavior.ParseEmptyString(lst.Count)))
            {
                lst.Add("^" + sb.ToString() + "$");
            }
            else
            {
                lst.Add(sb.ToString());
            }
            return lst;
        }

        /// <summary>
        /// Uses the same wildcard translation as ParseInput on every column, but adds no anchors
        /// and has no \x form; the character after a backslash must be one of \ * ? or a comma.
        /// </summary>
        private IList<string> ParseObjectPath(string attribute)
        {
            string validChars = "\\*?,";
            StringBuilder sb = new StringBuilder();
            List<string> list = new List<string>();
            bool escape = false;
            foreach (char ch in attribute)
            {
                if (escape)
                {
                    if (validChars.IndexOf(ch) < 0)
                    {
                        throw new ArgumentException(string.Format(v.mv(912356735), ch));
                    }
                    sb.Append(Regex.Escape(ch.ToString()));
                    escape = false;
                    continue;
                }
                switch (ch)
                {
                    case ',':
                        list.Add(sb.ToString());
                        sb.Length = 0;
                        break;
                    case '?':
                        sb.Append(".");
                        break;
                    case '\\':
                        escape = true;
                        break;
                    default:
                        sb.Append(Regex.Escape(ch.ToString()));
                        break;
                    case '*':
                        sb.Append(".*");
                        break;
                }
            }
            list.Add(sb.ToString());
            return list;
        }

        /// <summary>
        /// Keeps characters as plain text rather than regex syntax, and accepts after a backslash
        /// only characters found in validChars; a trailing backslash is dropped.
        /// </summary>
        private IList<string> ParseEventLogServer(string attribute)
        {
            string validChars = v.mv(912356632);
            StringBuilder sb = new StringBuilder();
            List<string> list = new List<string>();
            bool escape = false;
            foreach (char ch in attribute)
            {
                if (escape)
                {
                    if (validChars.IndexOf(ch) < 0)
                    {
                        throw new ArgumentException(string.Format(v.mv(912356735), ch));
                    }
                    sb.Append(ch);
                    escape = false;
                    continue;
                }
                switch (ch)
                {
                    case ',':
                        list.Add(sb.ToString());
                        sb.Length = 0;
                        break;
                    case '\\':
                        escape = true;
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            list.Add(sb.ToString());
            return list;
        }
    }
}
