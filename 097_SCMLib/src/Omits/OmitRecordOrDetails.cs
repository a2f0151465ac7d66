/*
 * Decides whether an activity record is omitted by the report-omit entries for one MO name. For
 * each entry whose record patterns match, the details that entry matches by description are
 * gathered into one list shared across all entries. The record is omitted once every one of its
 * details is in that list; otherwise the caller still receives the gathered details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SCMLib.DatabaseManagement;
using SCMLib.ServerSessions.Listeners;
using Ellavan.WSA.ChangesProcessing;
using SCMLib.Streams.Util.Filters;

namespace SCMLib.Omits
{
	public class OmitRecordOrDetails : IActivityRecordOmit
	{
		public const string OmitReportListName = "omitreportlist.txt";
		private readonly List<OmitRecordOrDetailsEntry> _filterList = new List<OmitRecordOrDetailsEntry>();
		private readonly string _moName;

		public OmitRecordOrDetails(ICollection<OmitRecordOrDetailsEntry> filters, string moName)
		{
			_moName = moName;
			_filterList.AddRange(filters);
		}

		#region IActivityRecordOmit Members
		public bool IsActivityRecordOmit(ScEvent record, string server, string who,
			out ICollection<IScDetail> omittedDetails)
		{
			omittedDetails = null;
			foreach (var filter in _filterList)
			{
				if (filter.OmitRecord(record, server, who, _moName))
				{
					// The list is created by the first matching entry, so it stays null when no
					// entry matches. A record with no details is omitted by any matching entry.
					omittedDetails = omittedDetails ?? new Collection<IScDetail>();
					bool isOmitted = true;
					foreach (var detail in record.Details)
					{
						// Details taken by an earlier entry count as covered. With details A and
						// B, one entry taking A and a later entry taking B together omit the
						// record.
						if (filter.OmitDetail(detail))
							omittedDetails.Add(detail);
						else if (!omittedDetails.Contains(detail))
							isOmitted = false;
					}
					if (isOmitted)
						return true;
				}
			}
			return false;
		}
		#endregion

		public static ICollection<OmitRecordOrDetailsEntry> ReadLines(IEnumerable<string> lines,
			IExceptionListener errListener)
		{
			var retVal = new List<OmitRecordOrDetailsEntry>();
			string line = null;
			foreach (var j in lines)
			{
				line = j;
				try
				{
					var entry = new OmitRecordOrDetailsEntry();
					entry.Init(line);
					retVal.Add(entry);
				}
				catch (Exception ex)
				{
					errListener.OnError(new OmitLineException(line, ex));
				}
			}

			return retVal;
		}

		public static ICollection<OmitRecordOrDetailsEntry> ReadFile(string omitFileName, IErrorListener errListener)
		{
			return ReadLines(
				OmitReader.ReadOmitFile(omitFileName),
				new ParseExceptionListener(omitFileName, errListener)
				);
		}

	}
}
