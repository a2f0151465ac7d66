/*
 * Drops errors that match any entry read from an omit-errors file, acting as a filter over Error
 * items. ReadFile loads the file's lines and ReadLines turns each one into an OmitErrorEntry. The
 * constructor wraps those entries, together with the managed object name, in a core that the base
 * filter obtains through CreateFilterCore.
 */
using System;
using System.Collections.Generic;
using System.Ext;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.ServerSessions;
using FSCRLib.FSStorage;
using System.Xml.Ext;
using FSCRLib.ServerAnalysis;
namespace FSCRLib.Omits
{
	public class OmitErrorFilter : SimpleFilter<Error>
	{
		private class ErrorFilterCore : SimpleFilter<Error>.IFilterCore
		{
			private string managedObjectName;

			private ICollection<OmitErrorEntry> entries;

			public ErrorFilterCore(ICollection<OmitErrorEntry> entries, string managedObjectName)
			{
				this.managedObjectName = managedObjectName;
				this.entries = entries;
			}

			/// <summary>
			/// Keeps the item only if every entry's Filter returns true; the first entry whose
			/// three patterns all match drops it, and an empty entry set keeps everything.
			/// </summary>
			public bool Filter(Error item)
			{
				if (item == null)
				{
					throw new ArgumentNullException(v.mv(912357309));
				}
				foreach (OmitErrorEntry entry in entries)
				{
					if (!entry.Filter(item, managedObjectName))
					{
						return false;
					}
				}
				return true;
			}
		}

		public const string OmitErrorListName = "omiterrors.txt";

		private string managedObjectName;

		private ErrorFilterCore filterCore;

		private List<OmitErrorEntry> filters = new List<OmitErrorEntry>();

		public OmitErrorFilter(ICollection<OmitErrorEntry> filters, string moName)
		{
			// The core holds the passed collection itself, not a copy.
			filterCore = new ErrorFilterCore(filters, moName);
		}

		public static ICollection<OmitErrorEntry> ReadLines(ICollection<string> lines, IExceptionListener errListener)
		{
			List<OmitErrorEntry> list = new List<OmitErrorEntry>();
			foreach (string item in lines)
			{
				// A line that fails to parse is reported through errListener and skipped, so the
				// remaining lines still load.
				try
				{
					OmitErrorEntry omitErrorEntry = new OmitErrorEntry();
					omitErrorEntry.Init(item);
					list.Add(omitErrorEntry);
				}
				catch (Exception e)
				{
					OmitLineException e2 = new OmitLineException(item, e);
					errListener.OnError(e2);
				}
			}
			return list;
		}

		public static ICollection<OmitErrorEntry> ReadFile(string omitFileName, ServerSessions.IErrorListener errListener)
		{
			ICollection<string> lines = OmitReader.ReadOmitFile(omitFileName);
			ParseExceptionListener exceptionListener = new ParseExceptionListener(omitFileName, errListener);
			return ReadLines(lines, exceptionListener);
		}

		protected override SimpleFilter<Error>.IFilterCore CreateFilterCore()
		{
			return filterCore;
		}
	}
}
