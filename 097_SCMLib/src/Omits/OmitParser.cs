/*
 * Splits a comma-separated omit line into fields. In columns that the given IColumnBehavior marks
 * as wildcard columns, each field is turned into an anchored regular expression.
 * EscapeColumnString escapes a cell's text before it is written into such a line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SCMLib.Properties;

namespace SCMLib.Omits
{
	public class OmitParser
	{
		#region Parse Tables

		internal static string EscapeColumnString(string cell, IColumnBehavior b, int itemPosition)
		{
			var retVal = new StringBuilder();
			const char esc = '\\';
			const char shrp = '#';
			const string toEsc = @"""*,:;\ ";
			const string escOnlyWc = @"?";
			const char hex = 'x';
			foreach (var ch in cell)
			{
				var s = ch.ToString();
				if (toEsc.Contains(s))
				{
					retVal.Append(esc);
					retVal.Append(s);
				}
				else if (escOnlyWc.Contains(s) && b.SupportWildcards(itemPosition))
				{
					retVal.Append(esc);
					retVal.Append(s);
				}
				else if (s == shrp.ToString())
				{
					// '#' is written as \x plus four digits because OmitReader cuts each line at
					// its first '#'.
					retVal.Append(esc);
					retVal.Append(hex);
					retVal.Append(((int)ch).ToString(@"D04", CultureInfo.InvariantCulture));
				}
				else
				{
					retVal.Append(ch);
				}
			}

			return retVal.ToString();
		}

		internal IList<string> ParseInput(string inputString, IColumnBehavior b)
		{
			var retVal = new List<string>();
			var sb = new StringBuilder();
			bool wc = b.SupportWildcards(0);
			const string esc = @",:;*?\#";
			const char hex = 'x';
			bool isEsc = false;

			for (int i = 0; i < inputString.Length; ++i)
			{
				var ch = inputString[i];
				if (isEsc)
				{
					switch (ch)
					{
						case hex:
							// \x takes the next four characters as a hex code, so \x0041 gives
							// 'A'; fewer than four following characters, or non-hex digits, throw.
							ch = (char)uint.Parse(inputString.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier);
							i += 4;
							break;
						default:
							if (esc.IndexOf(ch) < 0)
								throw new ArgumentException(string.Format(Resources.OmitLineInvalidEscapeSequence,
									"\\" + ch));
							break;
					}

					if (wc)
						sb.Append(Regex.Escape(ch.ToString()));
					else
						sb.Append(ch);
					isEsc = false;
				}
				else
				{
					switch (ch)
					{
						// In a wildcard column the field is anchored with ^ and $, so the pattern
						// must match the whole value. An empty field gets the anchors only if
						// ParseEmptyString allows it, since an empty pattern would match anything.
						case ',':
							if ((wc && (sb.Length > 0 || b.ParseEmptyString(retVal.Count))))
								retVal.Add("^" + sb.ToString() + "$");
							else
								retVal.Add(sb.ToString());
							sb.Length = 0;
							wc = b.SupportWildcards(retVal.Count);
							continue;
						case '\\':
							isEsc = true;
							continue;
						case '?':
							if (wc)
								sb.Append(@".");
							else
								sb.Append(ch);
							continue;
						case '*':
							if (wc)
								sb.Append(@".*");
							else
								sb.Append(ch);
							continue;
					}

					// Whitespace before a field's first character is dropped, and a run of
					// whitespace followed by a comma or the end of the line is skipped, so only
					// inner spaces are kept. For example, ' ab* , x?' gives ^ab.*$ and ^x.$ in
					// wildcard columns.
					if (!isEsc && char.IsWhiteSpace(ch))
					{
						if (sb.Length == 0)
							continue;
						int j;
						for (j = i + 1; j < inputString.Length; ++j)
						{
							if (!char.IsWhiteSpace(inputString[j]))
								break;
						}

						if (j == inputString.Length || inputString[j] == ',')
						{
							i = j - 1;
							continue;
						}
					}

					if (wc)
						sb.Append(Regex.Escape(ch.ToString()));
					else
						sb.Append(ch);
				}
			}

			// The last field is added here, so a line with N unescaped commas yields N+1 fields.
			if ((wc && (sb.Length > 0 || b.ParseEmptyString(retVal.Count))))
				retVal.Add("^" + sb.ToString() + "$");
			else
				retVal.Add(sb.ToString());
			return retVal;
		}
		#endregion
	}
}
