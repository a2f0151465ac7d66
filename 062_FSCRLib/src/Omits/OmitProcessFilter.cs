/*
 * Applies omit-store-process entries to file system events, removing process records and dropping
 * events left with none. ReadFile and ReadLines build the entries from text, reporting and
 * skipping lines that fail. The constructor wraps the entries, together with the managed object
 * name, in a core that the base filter gets from CreateFilterCore.
 */
using System;
using System.Collections.Generic;
using System.Ext;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.ServerSessions;
using PrivaLio.Security;
using FSCRLib.ServerAnalysis;
namespace FSCRLib.Omits
{
	public class OmitProcessFilter : AlteringFilter<FsEvent>
	{
		private class ProcessFilterCore : AlteringFilter<FsEvent>.IFilterCore
		{
			private string managedObjectName;

			private ICollection<OmitProcessEntry> entries;

			public ProcessFilterCore(ICollection<OmitProcessEntry> entries, string managedObjectName)
			{
				this.managedObjectName = managedObjectName;
				this.entries = entries;
			}

			public bool Mangle(ref FsEvent fae)
			{
				// Entries run in list order on the same event, so a later entry sees records
				// already removed by an earlier one; the first entry that returns false drops the
				// event.
				foreach (OmitProcessEntry entry in entries)
				{
					if (!entry.Mangle(ref fae, managedObjectName))
					{
						return false;
					}
				}
				return true;
			}
		}

		private ProcessFilterCore filterCore;

		public const string OmitStoreProcessListName = "omitstoreprocesslist.txt";

		public OmitProcessFilter(string moName, ICollection<OmitProcessEntry> filters)
		{
			filterCore = new ProcessFilterCore(filters, moName);
		}

		protected override AlteringFilter<FsEvent>.IFilterCore CreateFilterCore()
		{
			return filterCore;
		}

		public static ICollection<OmitProcessEntry> ReadLines(ICollection<string> lines, IExceptionListener errListener)
		{
			List<OmitProcessEntry> list = new List<OmitProcessEntry>();
			foreach (string item in lines)
			{
				// A bad line is reported through errListener and skipped.
				try
				{
					OmitProcessEntry omitProcessEntry = new OmitProcessEntry();
					omitProcessEntry.Init(item);
					list.Add(omitProcessEntry);
				}
				catch (Exception e)
				{
					OmitLineException e2 = new OmitLineException(item, e);
					errListener.OnError(e2);
				}
			}
			return list;
		}

		public static ICollection<OmitProcessEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			ICollection<string> lines = OmitReader.ReadOmitFile(omitFileName);
			ParseExceptionListener exceptionListener = new ParseExceptionListener(omitFileName, errListener);
			return ReadLines(lines, exceptionListener);
		}
	}
}
