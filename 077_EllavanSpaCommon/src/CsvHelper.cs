/*
 * Joins strings into one line and splits them back, with ';' between values and ',' between array
 * elements. A backslash escapes the backslash, the active separator, LF and CR, so nested arrays
 * and multi-line text survive inside a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.Spa.Common
{
	public static class CsvHelper
	{
		private const char Escape = '\\';
		private const char EscapeAlias = '\\';
		private const char Separator = ';';
		private const char SeparatorAlias = ';';
		private const char ArraySeparator = ',';
		private const char ArraySeparatorAlias = ',';
		private const char LineFeed = '\n';
		private const char LineFeedAlias = 'n';
		private const char CarriageReturn = '\r';
		private const char CarriageReturnAlias = 'r';

		/// <summary>
		/// Only a minimum count is enforced, so surplus fields are returned unchanged.
		/// </summary>
		public static string[] Split(string csvString, int expectedCount)
		{
			string[] result = SplitCore(csvString, Separator, SeparatorAlias).ToArray();
			if (result.Length < expectedCount)
			{
				throw new ArgumentException($"Following string expected '{expectedCount}' values:{Environment.NewLine}{csvString}");
			}

			return result;
		}

		public static string Join(params string[] values)
		{
			// Join() and Join("") both give an empty string, which Split reads back as one empty
			// field.
			if (values.Length == 0)
			{
				return string.Empty;
			}
			return JoinCore(values.Select(v => v ?? string.Empty), Separator, SeparatorAlias);
		}

		public static T[] SplitArray<T>(string arrayString, Func<string, T> elementParse)
		{
			// Null or empty input gives zero elements rather than one empty element, matching what
			// JoinArray writes for an empty array.
			if (string.IsNullOrEmpty(arrayString))
			{
				return new T[0];
			}

			return SplitCore(arrayString, ArraySeparator, ArraySeparatorAlias).Select(elementParse).ToArray();
		}

		public static string JoinArray<T>(T[] array, Func<T, string> elementToString)
		{
			return JoinCore(array.Select(elementToString), ArraySeparator, ArraySeparatorAlias);
		}

		/// <summary>
		/// Puts the separator before each value except the first, and writes each escapable
		/// character as a backslash plus its alias. For example, the values "a;b" and "c" become
		/// a\;b;c.
		/// </summary>
		private static string JoinCore(IEnumerable<string> values, char separator, char separatorAlias)
		{
			bool firstValue = true;

			StringBuilder builder = new StringBuilder();
			foreach (var value in values)
			{
				if (firstValue)
				{
					firstValue = false;
				}
				else
				{
					builder.Append(separator);
				}

				foreach (var character in value)
				{
					if (character == Escape)
					{
						builder.Append(Escape);
						builder.Append(EscapeAlias);
					}
					else if (character == separator)
					{
						builder.Append(Escape);
						builder.Append(separatorAlias);
					}
					else if (character == LineFeed)
					{
						builder.Append(Escape);
						builder.Append(LineFeedAlias);
					}
					else if (character == CarriageReturn)
					{
						builder.Append(Escape);
						builder.Append(CarriageReturnAlias);
					}
					else
					{
						builder.Append(character);
					}
				}
			}

			return builder.ToString();
		}

		private static IEnumerable<string> SplitCore(string csvString, char separator, char separatorAlias)
		{
			// True right after an unescaped backslash, so the next character is read as an alias.
			// An unknown alias is dropped, and a trailing lone backslash is ignored.
			bool anAliasCharacter = false;
			StringBuilder stringBuilder = new StringBuilder();
			foreach (var character in csvString)
			{
				if (anAliasCharacter)
				{
					if (character == EscapeAlias)
					{
						stringBuilder.Append(Escape);
					}
					else if (character == separatorAlias)
					{
						stringBuilder.Append(separator);
					}
					else if (character == LineFeedAlias)
					{
						stringBuilder.Append(LineFeed);
					}
					else if (character == CarriageReturnAlias)
					{
						stringBuilder.Append(CarriageReturn);
					}
					anAliasCharacter = false;
				}
				else
				{
					if (character == separator)
					{
						// Escaped separators were consumed as aliases, so only real field
						// boundaries reach this branch. Evaluation is lazy, which is why Split
						// forces it with ToArray.
						yield return stringBuilder.ToString();
						stringBuilder = new StringBuilder();
					}
					else if (character == Escape)
					{
						anAliasCharacter = true;
					}
					else
					{
						stringBuilder.Append(character);
					}
				}
			}

			// The last field is always yielded, so n separators give n+1 fields and an empty
			// string gives one empty field.
			yield return stringBuilder.ToString();
		}
	}
}
