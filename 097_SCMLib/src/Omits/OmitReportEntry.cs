using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SCMLib.DatabaseManagement;

namespace SCMLib.Omits
{
	/// <summary>
	/// One report (or store) omit rule: six wildcard fields matched against a change record.
	/// </summary>
	public class OmitReportEntry
	{
		private string _line;
		private string _moNameOmit;
		private string _whoOmit;
		private string _serverOmit;
		private string _wclassOmit;
		private string _pathOmit;
		private string _descriptionOmit;
		private readonly OmitParser _parser = new OmitParser();

		public string Line => _line;

		public void Init(string line)
		{
			_line = line;
			//omitString: <moName>, <who>, <serverName>, <wmiObjectClass>, <path>, <description>
			var fields = _parser.ParseInput(line, new ColumnBehavior());
			if (fields.Count != 6)
				throw new ArgumentException(WSABranding.Corporation + " Express" + "-10" + "15402", nameof(line));
			_moNameOmit = fields[0];
			_whoOmit = fields[1];
			_serverOmit = fields[2];
			_wclassOmit = fields[3];
			_pathOmit = fields[4];
			_descriptionOmit = fields[5];
		}

		/// <summary>
		/// True when the rule is for this plan and server and the record's object matches.
		/// </summary>
		public bool IsMatch(string moName, string serverName, ScEvent record)
		{
			string path = record.ObjectPathLocal ?? record.ObjectPath ?? string.Empty;
			return Regex.IsMatch(moName ?? string.Empty, _moNameOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(serverName ?? string.Empty, _serverOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(record.ObjectType ?? string.Empty, _wclassOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(path, _pathOmit, RegexOptions.IgnoreCase);
		}

		public bool IsWhoMatch(string who)
		{
			return Regex.IsMatch(who ?? string.Empty, _whoOmit, RegexOptions.IgnoreCase);
		}

		public bool IsDescriptionMatch(string description)
		{
			return Regex.IsMatch(description ?? string.Empty, _descriptionOmit, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Builds the rule line of an exclusion made in the plan's settings (who, what object, where),
		/// each value escaped, any other field a wildcard.
		/// </summary>
		public static string BuildOmitLine(string accountKind, string who, string what, string where)
		{
			var cb = new ColumnBehavior();
			Func<string, int, string> cell = (v, i) => string.IsNullOrEmpty(v) ? "*" : OmitParser.EscapeColumnString(v, cb, i);
			return string.Join(",", new[] { "*", cell(who, 1), cell(where, 2), "*", cell(what, 4), "*" });
		}

		internal sealed class ColumnBehavior : IColumnBehavior
		{
			public bool SupportWildcards(int index)
			{
				if (index < 0)
					throw new ArgumentOutOfRangeException(nameof(index));
				return true;
			}

			public bool ParseEmptyString(int index)
			{
				if (index < 0)
					throw new ArgumentOutOfRangeException(nameof(index));
				return true;
			}
		}
	}
}
