/*
 * Parses one omit-errors line into three case-insensitive regexes, for managed object name, server
 * and error text, and decides whether an error is kept.
 */
using System;
using System.Collections.Generic;
using System.Ext;
using System.Text.RegularExpressions;
using FSCRLib.ServerSessions;
namespace FSCRLib.Omits
{
	public class OmitErrorEntry
	{
		private sealed class ErrorColumnBehavior : IColumnBehavior
		{
			public bool SupportWildcards(int column)
			{
				return true;
			}

			/// <summary>
			/// Returning true makes an empty column become "^$", which matches only an empty value
			/// and not everything.
			/// </summary>
			public bool ParseEmptyString(int column)
			{
				return true;
			}
		}

		public Regex managedObjectName;

		public Regex server;

		public Regex errorText;

		private OmitParser parser = new OmitParser();

		public void Init(string line)
		{
			IList<string> list = parser.ParseInput(line, new ErrorColumnBehavior());
			if (list.Count != 3)
			{
				throw new ArgumentException(v.mv(912357345) + line);
			}
			managedObjectName = new Regex(list[0], RegexOptions.Compiled | RegexOptions.IgnoreCase);
			server = new Regex(list[1], RegexOptions.Compiled | RegexOptions.IgnoreCase);
			// Multiline lets ^ and $ anchor at line breaks, so a pattern need match only one line
			// of the text.
			errorText = new Regex(list[2], RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
		}

		public bool Filter(Error err, string moName)
		{
			if (managedObjectName.IsMatch(moName) && server.IsMatch(err.ServerName) && errorText.IsMatch(err.Text))
			{
				return false;
			}
			return true;
		}
	}
}
