using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Library.SQLTrace;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.ChangeBuilder
{
	public class DdlChangesBuilder
	{
		private readonly string _pathToSnapshot1;
		private readonly string _pathToSnapshot2;

		private readonly CancellationToken _cancellationToken;

		public DdlChangesBuilder(string pathToSnapshot1, string pathToSnapshot2, CancellationToken cancellationToken)
		{
			_pathToSnapshot1 = pathToSnapshot1;
			_pathToSnapshot2 = pathToSnapshot2;
			_cancellationToken = cancellationToken;
		}

		/// <summary>
		/// Every compared change is returned exactly once: paired with the name of the first trace
		/// file that attributed it, or with a null name if no trace file did.
		/// </summary>
		public IEnumerable<Tuple<string, SQLChange>> MakeChanges(List<Tuple<string, string>> traceFiles, string pathPatch)
		{
			List<Tuple<string, SQLChange>> changes = new List<Tuple<string, SQLChange>>();

			_cancellationToken.ThrowIfCancellationRequested();
			AccountChangeProcessor snapshotComparer = new AccountChangeProcessor(_cancellationToken);
			List<SQLChange> sqlChangesList = new List<SQLChange>();
			sqlChangesList.AddRange(snapshotComparer.CompareSnapshots(_pathToSnapshot1, _pathToSnapshot2));
			// Trigger pairs are collapsed before ProcessChanges sees the list, so the removed
			// entries never reach later processing or trace matching.
			sqlChangesList = HideTriggerDeleteAndReturnTriggerAddOperationGuid(sqlChangesList, _cancellationToken);
			snapshotComparer.ProcessChanges(sqlChangesList);

			// Each change gets a fresh key so trace results can be matched back to it and removed
			// without relying on SQLChange equality.
			Dictionary<Guid, SQLChange> changesFromTraceDictionary =
				sqlChangesList.ToDictionary(x => Guid.NewGuid(), x => x);

			foreach (var traceFile in traceFiles)
			{
				// Only entries the trace actually filled (a ChangedBy or a when other than
				// DateTime.MinValue) count as attributed; the rest stay unresolved.
				var guidForPair = FillSQLChangeByInfoFromTracer(
						traceFile.Item2,
						pathPatch,
						changesFromTraceDictionary.ToList())
					.Where(e => !String.IsNullOrEmpty(e.Value.ChangedBy) || e.Value.when != DateTime.MinValue);
				
				foreach (var pair in guidForPair)
				{
					// Removing the key means a later trace file cannot attribute the same change
					// again.
					if (changesFromTraceDictionary.ContainsKey(pair.Key))
						changesFromTraceDictionary.Remove(pair.Key);

					changes.Add(new Tuple<string, SQLChange>(traceFile.Item1, pair.Value));
				}
			}

			//rest of changes! 
			foreach (SQLChange change in changesFromTraceDictionary.Values)
				changes.Add(new Tuple<string, SQLChange>(null, change));

			return changes;
		}

		/// <summary>
		/// heavy code - search smart log in file. 
		/// because it is a huge log
		/// </summary>
		private List<KeyValuePair<Guid, SQLChange>> FillSQLChangeByInfoFromTracer(string pathLast, string pathPatch, List<KeyValuePair<Guid, SQLChange>> changesFromTraceList)
		{
			_cancellationToken.ThrowIfCancellationRequested();
			TraceCollector traceCollector = new TraceCollector
			{
				TraceFileName = pathLast
			};
			List<KeyValuePair<Guid, SQLChange>> addedChanges = traceCollector.CompareEvent(changesFromTraceList, pathPatch, _cancellationToken);

			return addedChanges;
		}

		/// <summary>
		/// TriggerAdd operation accompanies with TriggerDelete operation,  while  change is in databse,
		/// TriggerDelete should be just removed. And TriggerAdd operation should be treated as Modify operation 
		/// (as object get's deleted and added but has the same guid). So we replace TriggerAdd operation type. 
		/// this method searches TriggerDelete and TriggerAdd operations with the same ObjectGuid (it is a guid of object).
		/// If it finds them, it removes TriggerDelete, and replace TriggerAdd operation type
		/// </summary>
		private static List<SQLChange> HideTriggerDeleteAndReturnTriggerAddOperationGuid(List<SQLChange> changesList, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// The sort groups changes by change type, then by object guid, then by time, which the
			// single pass below depends on.
			changesList.Sort(new SqlChangeCompare());
			// The group anchor holds the guid of the first change in the current change-type run;
			// later guids in the same run are tested against it.
			string strObjectGuid = "0";
			ChangeType ctChangeType = ChangeType.ctNone;
			for (int i = 0; i < changesList.Count; i++)
			{
				cancellationToken.ThrowIfCancellationRequested();
				SQLChange change = changesList[i];
				ChangeType changeType = change.ctChangeType;
				if (changeType != ctChangeType)
				{
					strObjectGuid = change.strObjectGuid;
					ctChangeType = changeType;
				}
				else
				{
					try
					{
						if (change.ctChangeType == ChangeType.ctAdd ||
							change.ctChangeType == ChangeType.ctRemove ||
							change.ctChangeType == ChangeType.ctModify)
						{
							// A guid that does not start with the anchor begins a new object,
							// unless it contains the anchor elsewhere, in which case it is skipped
							// and kept.
							if (!change.strObjectGuid.StartsWith(strObjectGuid))
							{
								if (change.strObjectGuid.Contains(strObjectGuid))
									continue;

								strObjectGuid = change.strObjectGuid;
								ctChangeType = changeType;
								continue;
							}
						}

						string currentStrObjectGuid = change.strObjectGuid;
						bool isNeedToDelete = false;
						if (change.ctChangeType == ChangeType.ctAdd ||
							change.ctChangeType == ChangeType.ctRemove)
						{
							if (currentStrObjectGuid.StartsWith(strObjectGuid) &&
								ctChangeType == changeType)
							{
								isNeedToDelete = true;
							}
						}

						//TriggerDelete and TriggerAdd
						if (isNeedToDelete)
						{
							// Stepping i back after RemoveAt keeps the next element from being
							// skipped.
							changesList.RemoveAt(i);
							i--;
						}

					}
					catch (Exception ex)
					{
						// A failure on one entry is only traced, and the pass continues with the
						// next entry.
						Trace.TraceInformation(ex.ToString());
					}
				}
			}

			return changesList;

		}

	}
}
