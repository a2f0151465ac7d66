/*
 * Turns comma-separated rule text into per-field regular expressions and decides omission against
 * three static rule lists. ParseInput splits a line into fields and converts wildcards into
 * anchored patterns. The generic ParseLine then hands each field to a caller-supplied filler that
 * writes it into a new record, and files that record in one list according to its source and
 * whether it omits or keeps. IsOmitted runs a caller-supplied checker over the lists in a fixed
 * order: file rules first, then configured keep rules, then configured omit rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PrivaLio;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Holds the parsing step that does not depend on record types; the generic class below derives
    /// from it and calls ParseInput directly.
    /// </summary>
    public class OmitHelper
    {
        /// <param name="supportWildcards">knows if wildcards should be parsed</param>
        /// <param name="allowNewLine">knows if NewLine should be parsed</param>
        public static List<string> ParseInput(string input, Func<int, bool> parseEmptyString = null, Func<int, bool> supportWildcards = null, bool allowNewLine = false)
        {
            // Splits input on unescaped commas; a field with wildcards on becomes an anchored
            // ^...$ pattern, otherwise it is kept raw. A bad escape or a refused empty field
            // traces a warning and returns null. With defaults, "Plan*, srv?" yields
            // "^Plan[^\\/]*?$" and "^srv[^\\/]$".
            List<string> lst = new List<string>();
            StringBuilder sb = new StringBuilder();
            // supportWildcards is asked with the index of the field about to be read; null means
            // wildcards for every field.
            bool wildcards = supportWildcards?.Invoke(0) ?? true;
            // With allowNewLine, an escaped backslash or n is passed on as the regex escape \\ or
            // \n rather than made literal; without it, an escaped n is an invalid escape.
            string nonEscapedChars = allowNewLine ? "\\n" : string.Empty;
            string validEscapedChars = "\\,?*s{x";
            char unicodeChar = 'x';
            bool escaped = false;

            //should go in cycle to not skip the last char
            for (int i = 0; i < input.Length; i++)
            {
                var c = input[i];

                if (escaped)
                {
                    if (c == unicodeChar)
                    {
                        // \x must be followed by four hex digits giving the character code; a
                        // shorter tail or non-hex text makes Substring or uint.Parse throw out of
                        // ParseInput.
                        c = (char)uint.Parse(input.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier);
                        i += 4;
                    }
                    else if (validEscapedChars.IndexOf(c) < 0 && nonEscapedChars.IndexOf(c) < 0)
                    {
                        Trace.TraceWarning(string.Format(Strings.GetString("omitInvalidEscapeCharactorWarning"), c, lst.Count, i, input));
                        return null;
                    }

                    //in Regex \\.? - is not valid syntax but \\\\.? is valid
                    //and we need add another \\. So we add \\\\x.?
                    if (nonEscapedChars.IndexOf(c) >= 0)
                    {
                        sb.Append('\\').Append(c);
                    }
                    else if (wildcards)
                    {
                        // An escaped wildcard is made literal in the pattern, so \* matches a star
                        // rather than any text.
                        sb.Append(Regex.Escape(c.ToString()));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    escaped = false;
                }
                else
                {
                    switch (c)
                    {
                        case ',':
                            // parseEmptyString gets the index of the field being closed; null
                            // allows empty fields, and a false answer for an empty field rejects
                            // the whole line.
                            if (!(parseEmptyString?.Invoke(lst.Count) ?? true) && sb.Length == 0)
                            {
                                Trace.TraceWarning(string.Format(Strings.GetString("omitEmptyItemWarning"), lst.Count, i, input));
                                return null;
                            }
                            if (wildcards)
                            {
                                lst.Add("^" + sb.ToString() + "$");
                            }
                            else
                            {
                                lst.Add(sb.ToString());
                            }
                            // Clears the buffer and picks the wildcard mode for the next field,
                            // whose index is now lst.Count.
                            sb.Length = 0;
                            wildcards = supportWildcards?.Invoke(lst.Count) ?? true;
                            break;
                        case '\\':
                            escaped = true;
                            break;
                        case '?':
                            if (wildcards)
                            {
                                // ? matches one character other than a slash or backslash, and * a
                                // lazy run of such characters, so wildcards never cross a path
                                // separator.
                                sb.Append(@"[^\\/]");
                            }
                            else
                            {
                                sb.Append(c);
                            }
                            break;
                        case '*':
                            if (wildcards)
                            {
                                sb.Append(@"[^\\/]*?");
                            }
                            else
                            {
                                sb.Append(c);
                            }
                            break;
                        default:
                            // Leading whitespace of a field is dropped. Whitespace followed only
                            // by more whitespace up to a comma or the end is trailing and also
                            // dropped, by moving i to just before that comma. Inner whitespace is
                            // kept, so " a b ,c" gives the fields a b and c before anchoring.
                            if (!escaped && char.IsWhiteSpace(c))
                            {
                                if (sb.Length != 0)
                                {
                                    int j = i + 1;
                                    for (; j < input.Length; j++)
                                    {
                                        if (!char.IsWhiteSpace(input[j]))
                                        {
                                            break;
                                        }
                                    }
                                    if (j == input.Length || input[j] == ',')
                                    {
                                        i = j - 1;
                                        continue;
                                    }
                                }
                                else
                                {
                                    //spaces at the beginning are skipped
                                    continue;
                                }
                            }
                            if (wildcards)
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
            }

            // The last field has no closing comma. It is anchored if non-empty or if empty fields
            // are allowed at its index. An empty field that is not allowed is stored as a plain
            // empty string and the line is still accepted, and a field without wildcards is stored
            // raw.
            if (wildcards && (sb.Length != 0 || (parseEmptyString?.Invoke(lst.Count) ?? true)))
            {
                lst.Add("^" + sb.ToString() + "$");
            }
            else
            {
                lst.Add(sb.ToString());
            }

            return lst;
        }
    }

    /// <summary>
    /// Each closed generic type gets its own copies of the three static lists, so each
    /// specialization keeps its own rules.
    /// </summary>
    public class OmitHelper<TOmitRecord, TWhat> : OmitHelper
        where TOmitRecord : new()
    {
        /// <summary>
        /// Rules parsed with isFromConfig false, consulted before any configured rule.
        /// </summary>
        internal static List<TOmitRecord> fileOmitRecords = new List<TOmitRecord>();
        internal static List<TOmitRecord> omitRecords = new List<TOmitRecord>();
        internal static List<TOmitRecord> dontOmitRecords = new List<TOmitRecord>();

        /// <summary>
        /// Function to check line against list of ignore records
        /// </summary>
        /// <returns>Index of matched Omit Record from all lists OR -1 if nothing match</returns>
        internal delegate int OmitChecker(string monitoringPlan, string server, TWhat what, List<TOmitRecord> records);

        internal static bool IsOmitted(OmitChecker checker, string monitoringPlan, string server, TWhat what)
        {
            return AuxCheckRule(checker, monitoringPlan, server, what, out _) >= 0;
        }

        internal static bool IsOmitted(OmitChecker checker, string monitoringPlan, string server, TWhat what, out int recordIndex, out bool isConfigOmit)
        {
            recordIndex = AuxCheckRule(checker, monitoringPlan, server, what, out isConfigOmit);
            return recordIndex >= 0;
        }

        /// <summary>
        /// A match among file rules wins with isConfigOmit false. Otherwise isConfigOmit becomes
        /// true, and a matching keep rule returns -1 even if an omit rule would also match. Only
        /// then are configured omit rules checked. The returned index is counted within the list
        /// that matched, not across all lists.
        /// </summary>
        private static int AuxCheckRule(OmitChecker checker, string monitoringPlan, string server, TWhat what, out bool isConfigOmit)
        {
            isConfigOmit = false;

            int found_ind = checker.Invoke(monitoringPlan, server, what, fileOmitRecords);
            if (found_ind >= 0)
                return found_ind;

            isConfigOmit = true;
            found_ind = checker.Invoke(monitoringPlan, server, what, dontOmitRecords);
            if (found_ind >= 0) // found in "dont omit" list
                return -1;

            return checker.Invoke(monitoringPlan, server, what, omitRecords);
        }

        public delegate void OmitRecordFiller(TOmitRecord record, int index, string value);

        public static bool ParseLine(OmitRecordFiller filler, string line, bool isFromConfig = false, bool isOmit = true)
        {
            // Only field 1 may be empty, wildcards apply to every field, and escaped newlines are
            // not accepted.
            List<string> lst = ParseInput(line, (i) => i == 1, null, false);
            if (lst == null)
            {
                return false;
            }
            if (lst.Count == 0)
                return true;

            TOmitRecord rec = new TOmitRecord();

            for (int i = 0; i < lst.Count; i++)
            {
                filler(rec, i, lst[i]);
            }

            // Omit rules go to omitRecords when from config and to fileOmitRecords otherwise. Keep
            // rules are stored only when from config; a keep rule from anywhere else is dropped
            // while the line still reports success.
            if (isOmit)
            {
                if (isFromConfig)
                {
                    omitRecords.Add(rec);
                }
                else
                {
                    fileOmitRecords.Add(rec);
                }
            }
            else if (isFromConfig)
            {
                dontOmitRecords.Add(rec);
            }
            return true;
        }
    }
}
