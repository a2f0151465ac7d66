/*
 * Joins strings into one comma-separated string and splits it back, escaping each element by
 * doubling backslashes and then putting a backslash before each comma.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.UAVR.ServerLib.Helpers
{
	public static class StringEscapeUtils
	{
		private static readonly string escapeOne = new string('\\', 1);
		private static readonly string escapeTwo = new string('\\', 2);
		private static readonly string delimiter = new string(',', 1);
		private static readonly string escapedDelimiter = new string(new[] { '\\', ',' });

		public static String JoinUnescapeData(String[] data)
		{
			if (data == null || data.Length == 0)
				return String.Empty;
			return String.Join(delimiter, data.Select(Escape).ToArray());
		}

		public static String[] SplitEscapeString(String str)
		{
			if (String.IsNullOrEmpty(str))
				return new String[0];
			// A comma splits only when the count of backslashes seen so far is even; an escaped
			// comma bumps the count back to even. Example: a\,b,c\\ splits at the second comma
			// into a,b and c\ after unescaping.
			int lenght = str.Length;
			int backslashCount = 0;
			StringBuilder buffer = new StringBuilder(lenght);
			List<String> list = new List<String>();
			foreach (var ch in str)
			{
				if (ch == '\\')
					backslashCount++;
				if (ch == ',')
				{
					if (backslashCount % 2 == 0)
					{
						list.Add(Unescape(Convert.ToString(buffer)));
						buffer.Remove(0, buffer.Length);
						continue;
					}
					else
						backslashCount++;
				}
				buffer.Append(ch);
			}
			list.Add(Unescape(Convert.ToString(buffer)));
			return list.ToArray();
		}

		private static String Escape(String str)
		{
			var isNotEscaped = new StringBuilder(str);
			// Backslashes are doubled before commas are escaped, so the backslash added before a
			// comma is not doubled itself; Unescape undoes the steps in reverse order.
			isNotEscaped = isNotEscaped.Replace(escapeOne, escapeTwo);
			isNotEscaped = isNotEscaped.Replace(delimiter, escapedDelimiter);
			return isNotEscaped.ToString();
		}

		private static String Unescape(String str)
		{
			var isEscaped = new StringBuilder(str);
			isEscaped = isEscaped.Replace(escapedDelimiter, delimiter);
			isEscaped = isEscaped.Replace(escapeTwo, escapeOne);
			return isEscaped.ToString();
		}
	}
}
