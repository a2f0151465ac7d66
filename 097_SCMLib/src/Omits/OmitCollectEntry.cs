/*
 * Turns one collect-omit line into case-insensitive patterns and tests a collected object against
 * them. Init must run before IsMatch. It parses the line with OmitParser, keeps the first three
 * fields as patterns for MO name, server name and object class, and stores the rest as property
 * name/value pairs. A match needs every one of these to hold.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SCMLib.ServerSessions;

namespace SCMLib.Omits
{
	public class OmitCollectEntry
	{
		private string _moName;
		private string _wmiNamespace;
		private string _wmiObjectClass;
		private string _line;
		private readonly Dictionary<string, string> _propList = new Dictionary<string, string>();
		private OmitParser _parser = new OmitParser();

		public OmitCollectEntry()
		{
		}

		public string Line => _line;

		private void SetLine(string line)
		{
			_line = line;
		}

		public void Init(string line)
		{
			SetLine(line);
			//omitString: <MO name>, <server name>, <WMIObjectClass>, <PropName>, <PropVal>, ...
			var fields = _parser.ParseInput(line, new ColumnBehavior());
			if (fields.Count < 3)
				throw new ArgumentException(WSABranding.Corporation + " Express" + "-10" + "15413", nameof(line));
			_moName = fields[0];
            _wmiNamespace = fields[1];
			_wmiObjectClass = fields[2];
			// The fields after the third must pair up: five fields give one property, while four
			// fields throw.
			if (new List<string>(fields).GetRange(2, fields.Count - 3).Count % 2 != 0)
				throw new ArgumentException(nameof(line));
			// Odd indexes hold property names and the next even index holds that property's value
			// pattern; a repeated name keeps its last value pattern.
			for (int i = 3; i < fields.Count - 1; i += 2)
				_propList[fields[i]] = fields[i + 1];
		}

		public bool IsMatch(string moName, string serverName, string wmiObjectClass,
			IDictionary<string, string> props)
		{
			return Regex.IsMatch(moName, _moName, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(serverName, _wmiNamespace, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(wmiObjectClass, _wmiObjectClass, RegexOptions.IgnoreCase) &&
				IsMatchProp(props);
		}

		private bool IsMatchProp(IDictionary<string, string> props)
		{
			foreach (var propName in _propList.Keys)
			{
				// A listed property that is missing from props fails the match, so an entry with
				// no properties accepts any props.
				if (!props.TryGetValue(propName, out var propValue))
					return false;
				if (!Regex.IsMatch(propValue, _propList[propName], RegexOptions.IgnoreCase))
					return false;
			}
			return true;
		}

		#region Nested type: ColumnBehavior

		private sealed class ColumnBehavior : IColumnBehavior
		{
			public bool SupportWildcards(int item)
			{
				if (item < 0)
					throw new ArgumentOutOfRangeException();
				// Columns 0 to 2 and the property values (even columns from 4) become patterns;
				// property names (odd columns) stay literal so they can be used as dictionary
				// keys.
				if (item <= 2)
					return true;
				return item%2 == 0;
			}

			public bool ParseEmptyString(int item)
			{
				return true;
			}
		}

		#endregion
	}
}
