/*
 * Parses an omit-store-process line into managed object, file path and process path patterns, and
 * removes matching process records from file system events.
 */
using System;
using System.Collections.Generic;
using System.Ext;
using System.Linq;
using System.Text.RegularExpressions;
using FSCRLib.DatabaseManagement.NG;
namespace FSCRLib.Omits
{
	public class OmitProcessEntry
	{
		private sealed class ProcessColumnBehavior : IColumnBehavior
		{
			public bool SupportWildcards(int column)
			{
				return true;
			}

			public bool ParseEmptyString(int column)
			{
				return true;
			}
		}

		private Regex managedObjectName;

		private Regex filePath;

		private Regex processPath;

		private OmitParser parser = new OmitParser();

		public void Init(string line)
		{
			IList<string> list = parser.ParseInput(line, new ProcessColumnBehavior());
			if (list.Count != 3)
			{
				throw new ArgumentException(v.mv(912357345) + line);
			}
			managedObjectName = new Regex(list[0], RegexOptions.Compiled | RegexOptions.IgnoreCase);
			filePath = new Regex(list[1], RegexOptions.Compiled | RegexOptions.IgnoreCase);
			processPath = new Regex(list[2], RegexOptions.Compiled | RegexOptions.IgnoreCase);
		}

		public bool Mangle(ref FsEvent fse, string moName)
		{
			// Events for another managed object or file, or with no WhoData, pass through
			// unchanged.
			if (!managedObjectName.IsMatch(moName) || !filePath.IsMatch(fse.ObjectPath) || fse.WhoData.Count == 0)
			{
				return true;
			}
			List<WhoData> list = new List<WhoData>();
			foreach (WhoData whoData in fse.WhoData)
			{
				// A record with a null or empty ProcessPath is always kept, even under a *
				// pattern.
				if (!string.IsNullOrEmpty(whoData.ProcessPath) && processPath.IsMatch(whoData.ProcessPath))
				{
					continue;
				}
				list.Add(whoData);
			}
			// If every record was removed, the whole event is dropped by returning false.
			if (list.Count == 0)
			{
				return false;
			}
			// Example: three records with one matching leave two, so the list is rebuilt in place
			// and the event is kept.
			if (list.Count < fse.WhoData.Count)
			{
				fse.WhoData.Clear();
				foreach (WhoData item in list)
				{
					fse.WhoData.Add(item);
				}
			}
			return true;
		}
	}
}
