/*
 * Holds one parsed omit line and tests whether an event matches it. Init must run before IsMatch,
 * since IsMatch uses the regexes Init builds: it splits the line into a managed object pattern, an
 * event log server name, an object path pattern and optional name and value property pairs.
 * IsMatch requires all three leading columns to match and then every stored property to be present
 * with an equal value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FSCRLib.Omits
{
	public class OmitCollectEntry
	{
		public OmitCollectEntry()
		{
		}

		public String Line
		{
			get { return m_line; }
		}

		public void Init(string line)
		{
			m_line = line;

			IList<string> columns = OmitParser.ParseInput(line, new _ColumnBehaviour());

			if (columns.Count < 3)
				throw new ArgumentException("Line contains wrong number of columns: " + line);

			m_regexpr = new Regex(columns[0], RegexOptions.IgnoreCase | RegexOptions.Compiled);
			m_eventLogPattern = columns[1];

			m_objRegexpr = new Regex(columns[2], RegexOptions.IgnoreCase | RegexOptions.Compiled);

			// The columns after the third must come in pairs: seven columns give the pairs (3,4)
			// and (5,6), while six columns throw.
			var props = new List<string>(columns).GetRange(2, columns.Count - 3);
			if( props.Count % 2 != 0)
				throw new ArgumentException("Property $object pairs are uncompleted");

			for (int i = 3; i < columns.Count-1; i+=2)
			{
				// A name repeated on the line keeps its last value.
				m_props_to_match[columns[i]] = columns[i + 1];
			}
		}

		public bool IsMatch(string moName, string eventLogServer, String objectPath, IDictionary<string, string> props)
		{
			// An empty server column matches any server; otherwise the server must equal it,
			// ignoring case.
			if (m_regexpr.IsMatch(moName) &&
				(m_eventLogPattern == string.Empty || StringComparer.OrdinalIgnoreCase.Equals(m_eventLogPattern, eventLogServer)) &&
				m_objRegexpr.IsMatch(objectPath))
			{
				return MatchProperties(props);
			}
			return false;
		}

		bool MatchProperties(IDictionary<string, string> props)
		{
			foreach (string name in m_props_to_match.Keys)
			{
				string value;
				// A name missing from props fails the match; extra names in props are ignored, and
				// with no stored pairs any props match.
				if( !props.TryGetValue(name, out value) || !StringComparer.OrdinalIgnoreCase.Equals(value, m_props_to_match[name]) )
					return false;
			}
			return true;
		}
		string					 m_line;
		Regex					 m_regexpr;
		Regex					 m_objRegexpr;
		string					 m_eventLogPattern;
		Dictionary<string,string>  m_props_to_match = new Dictionary<string, string>();

		private readonly OmitParser OmitParser = new OmitParser();

		#region Private class _ColumnBehaviour
		private sealed class _ColumnBehaviour : IColumnBehavior
		{
			public bool SupportWildcards(int column)
			{
				if( column < 0 )
					throw new ArgumentOutOfRangeException();
				return column == 0 || column == 2;
			}

			public bool ParseEmptyString(int column)
			{
				return true;
			}
		}
		#endregion
	}
}
