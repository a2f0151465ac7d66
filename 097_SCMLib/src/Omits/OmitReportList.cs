using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Omits
{
	/// <summary>
	/// The report (or store) omit rules of one plan for one server: a record whose object a rule
	/// matches loses the accounts the rule names, and the details it names when no account is left;
	/// a record left with neither is dropped.
	/// </summary>
	public class OmitReportList : Streams.Util.Filters.AlteringFilter<ScEvent>
	{
		public const string OmitStoreListName = "omitstorelist.txt";
		public const string OmitReportListName = "omitreportlist.txt";

		private readonly string _moName;
		private readonly string _serverName;
		private readonly ICollection<OmitReportEntry> _entryList;

		public OmitReportList(string moName, string serverName, ICollection<OmitReportEntry> entryList)
		{
			_moName = moName;
			_serverName = serverName;
			_entryList = entryList;
		}

		public string MoName => _moName;

		public static ICollection<OmitReportEntry> ReadLines(IEnumerable<string> lines, IExceptionListener errListener)
		{
			var retval = new List<OmitReportEntry>();
			foreach (var line in lines)
			{
				try
				{
					var entry = new OmitReportEntry();
					entry.Init(line);
					retval.Add(entry);
				}
				catch (Exception ex)
				{
					errListener.OnError(new OmitLineException(line, ex));
				}
			}
			return retval;
		}

		public static ICollection<OmitReportEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			return ReadLines(OmitReader.ReadOmitFile(omitFileName), new ParseExceptionListener(omitFileName, errListener));
		}

		public ICollection<string> GetLines()
		{
			var lines = new List<string>();
			foreach (var entry in _entryList)
				lines.Add(entry.Line);
			return lines;
		}

		/// <summary>
		/// False when the record is to be dropped; otherwise the record keeps what no rule omits.
		/// </summary>
		public bool Mangle(ref ScEvent record)
		{
			foreach (var entry in _entryList)
			{
				if (!entry.IsMatch(_moName, _serverName, record))
					continue;

				record.WhoData.RemoveAll(s => entry.IsWhoMatch(s.Who));
				if (record.WhoData.Count == 0)
				{
					record.Details.RemoveAll(d => entry.IsDescriptionMatch(d.ToString()));
					if (record.Details.Count == 0)
						return false;
				}
			}
			return true;
		}

		protected override IFilterCore CreateFilterCore()
		{
			return new Core(this);
		}

		private sealed class Core : IFilterCore
		{
			private readonly OmitReportList list;

			public Core(OmitReportList list)
			{
				this.list = list;
			}

			public bool Mangle(ref ScEvent record)
			{
				return list.Mangle(ref record);
			}
		}
	}
}
