/*
 * Holds the parsed collect-omit entries for one MO name and answers whether a server object is
 * omitted. ReadFile feeds OmitReader's lines to ReadLines, which builds one entry per line.
 * IsMatch returns true as soon as any entry matches with the list's MO name.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Omits
{
	public class OmitCollectList
	{
		public const string OmitCollectListName = "omitcollectlist.txt";
		public const string OmitSitCollectListName = "omitsitcollectlist.txt";
		private readonly string _moName;
		private readonly List<OmitCollectEntry> _entryList = new List<OmitCollectEntry>();

		public OmitCollectList(string moName, ICollection<OmitCollectEntry> list)
		{
			_moName = moName;
			_entryList.AddRange(list);
		}

		public string MoName => _moName;

		public static ICollection<OmitCollectEntry> ReadLines(ICollection<string> lines, IExceptionListener errListener)
		{
			var retval = new List<OmitCollectEntry>();
			string line = null;
			foreach (var j in lines)
			{
				line = j;
				try
				{
					var entry = new OmitCollectEntry();
					entry.Init(line);
					retval.Add(entry);
				}
				catch (Exception ex)
				{
					// A bad line is reported through the listener, wrapped together with its text,
					// and then skipped so the remaining lines still load.
					errListener.OnError(new OmitLineException(line, ex));
				}
			}

			return retval;
		}

		public static ICollection<OmitCollectEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			return ReadLines(
				OmitReader.ReadOmitFile(omitFileName),
				new ParseExceptionListener(omitFileName, errListener)
			);
		}

		public bool IsMatch(string serverName, string wmiObjectClass)
		{
			// Passes an empty property dictionary, so entries that list any properties never match
			// through this overload.
			return IsMatch(serverName, wmiObjectClass, new Dictionary<string, string>());
		}

		public bool IsMatch(string serverName, string wmiObjectClass, IDictionary<string, string> props)
		{
			foreach (var omit in _entryList)
				if (omit.IsMatch(MoName, serverName, wmiObjectClass, props))
					return true;
			return false;
		}

		public ICollection<string> GetLines()
		{
			var lines = new List<string>();
			foreach (var entry in _entryList)
				lines.Add(entry.Line);
			return lines;
		}
	}
}
