/*
 * Parses one report-omit line into six anchored patterns and tests records and their details
 * against them; Init must run before either test.
 */
using System;
using System.Text.RegularExpressions;
using SCMLib.DatabaseManagement;
namespace SCMLib.Omits
{
	public class OmitRecordOrDetailsEntry
	{
		private string _moNameOmit;
		private string _whoOmit;
		private string _serverOmit;
		private string _wclassOmit;
		private string _pathOmit;
		private string _descriptionOmit;
		private OmitParser _parser = new OmitParser();

		public OmitRecordOrDetailsEntry() { }

		public void Init(string line)
		{
			//omitString: <moName>, <who>, <serverName>, <wmiObjectClass>, <path>, <description>
			var fields = _parser.ParseInput(line, new OmitReportEntry.ColumnBehavior());
			if (fields.Count != 6)
				throw new ArgumentException(WSABranding.Corporation + " Express" + "-10" + "15402", nameof(line));
			_moNameOmit = fields[0];
			_whoOmit = fields[1];
			_serverOmit = fields[2];
			_wclassOmit = fields[3];
			_pathOmit = fields[4];
			_descriptionOmit = fields[5];
		}

		public bool OmitRecord(ScEvent record, string serverName, string who, string moName)
		{
			// The local object path is preferred, and the plain path is used only when the local
			// one is null.
			string pathL = record.ObjectPathLocal ?? record.ObjectPath;
			// All five record patterns must match; the description pattern is used only by
			// OmitDetail.
			return (
				Regex.IsMatch(moName, _moNameOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(serverName, _serverOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(record.ObjectType, _wclassOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(pathL, _pathOmit, RegexOptions.IgnoreCase) &&
				Regex.IsMatch(who, _whoOmit, RegexOptions.IgnoreCase)
				);
		}

		public bool OmitDetail(IScDetail detail)
		{
			// Only property-name changes can be omitted, and they are matched on their name; every
			// other kind of detail returns false.
			var pnCh = detail as PropertyNameChange;
			if (pnCh != null)
				return Regex.IsMatch(pnCh.Name, _descriptionOmit, RegexOptions.IgnoreCase);
			return false;
		}
	}
}
