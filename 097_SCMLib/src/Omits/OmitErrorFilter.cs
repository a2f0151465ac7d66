/*
 * Filters error reports through a list of error-omit entries. ReadFile and ReadLines build the
 * entries from a file and skip lines that fail to parse. The constructor hands the entries to a
 * FilterCore, which the inherited SimpleFilter obtains through CreateFilterCore.
 * ApplyOmitToListener adapts a listener to an output, routes it through the inherited
 * CreateOutputConveyer, and adapts the result back to a listener.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.Omits
{
	public class OmitErrorFilter : SimpleFilter<Error>
	{
		public const string OmitErrorListName = "omitErrors.txt";
		private FilterCore _filter;

		public OmitErrorFilter(ICollection<OmitErrorEntry> filters, string moName)
		{
			_filter = new FilterCore(filters, moName);
		}

		public static ICollection<OmitErrorEntry> ReadLines(ICollection<string> lines, IExceptionListener errListener)
		{
			var retval = new List<OmitErrorEntry>();
			string line = null;
			foreach (var j in lines)
			{
				line = j;
				try
				{
					var flt = new OmitErrorEntry();
					flt.Init(line);
					retval.Add(flt);
				}
				catch (Exception ex)
				{
					// Each failing line is reported with its text and left out, and parsing
					// continues with the next line.
					errListener.OnError(new OmitLineException(line, ex));
				}
			}

			return retval;
		}

		public static ICollection<OmitErrorEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			return ReadLines(
				OmitReader.ReadOmitFile(omitFileName),
				new ParseExceptionListener(omitFileName, errListener)
				);
		}

		public ICollection<string> GetLines()
		{
			var lines = new List<string>();
			foreach (var entry in _filter.EntryList)
				lines.Add(entry.Line);
			return lines;
		}
	   
		public IErrorListener ApplyOmitToListener(IErrorListener iel)
		{
			return new ErrorOutputToListener(
				CreateOutputConveyer(new ErrorListenerToOutput(iel))
				);
		}

		#region Nested type: FilterCore

		internal class FilterCore : IFilterCore
		{
			private string _moName;
			private readonly ICollection<OmitErrorEntry> _filters;

			public FilterCore(ICollection<OmitErrorEntry> filters, string moName)
			{
				_moName = moName;
				// Keeps the caller's collection itself, whereas EntryList returns a copy of it.
				_filters = filters;
			}

			public ICollection<OmitErrorEntry> EntryList
			{
				get
				{
					return new List<OmitErrorEntry>(_filters);
				}
			}

			public bool Filter(Error error)
			{
				// A null error throws. Otherwise the error is kept only if no entry omits it, and
				// the first entry that omits it stops the loop.
				if (error == null)
					throw new ArgumentNullException(nameof(error));
				foreach (var flt in _filters)
					if (!flt.Filter(error, _moName))
						return false;
				return true;
			}
		}
		#endregion

		protected override IFilterCore CreateFilterCore()
		{
			return _filter;
		}
	}
}
