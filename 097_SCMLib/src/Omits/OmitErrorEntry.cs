/*
 * Holds one error-omit line as three anchored patterns, for MO name, server name and error text,
 * and decides whether an error survives it. Init must run before Filter.
 */
using System;
using System.Text.RegularExpressions;
using SCMLib.ServerSessions;

namespace SCMLib.Omits
{
	public class OmitErrorEntry
	{
		private string _moName;
		private string _host;
		private string _eventRegex;
		private string _line;
		private OmitParser _parser = new OmitParser();

		public OmitErrorEntry() { }

		public string Line => _line;

		private void SetLine(string line)
		{
			_line = line;
		}

		public void Init(string line)
		{
			SetLine(line);
			//omitString: <moName>, <serverName>, <error text>
			var fields = _parser.ParseInput(line, new ColumnBehavior());
			if (fields.Count != 3)
				throw new ArgumentException(WSABranding.Corporation + " Express" + "-1015387", nameof(line));
			_moName = fields[0];
			_host = fields[1];
			_eventRegex = fields[2];
		}

		/// <summary>
		/// Returns true to keep the error and false only when all three patterns match. Multiline
		/// lets ^ and $ in the text pattern bind at line breaks, so the pattern can match a single
		/// line of multi-line error text.
		/// </summary>
		public bool Filter(Error err, string moName)
		{
			return !Regex.IsMatch(moName, _moName, RegexOptions.IgnoreCase) ||
					!Regex.IsMatch(err.ServerName, _host, RegexOptions.IgnoreCase) ||
					!Regex.IsMatch(err.Text, _eventRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline);
		}

		#region Nested type: ColumnBehavior

		internal class ColumnBehavior : IColumnBehavior
		{
			public bool SupportWildcards(int item)
			{
				return true;
			}

			public bool ParseEmptyString(int item)
			{
				return true;
			}
		}
		#endregion
	}
}
