using System;
using System.Collections.Generic;
using System.Collections;

using FSCRLib.DataProcessing;
using FSCRLib.DatabaseManagement;
using FSCRLib.TaskInfo;
using FSCRLib.ShareAnalysis;
using FSCRLib.UFunctions;
using PrivaLio.DataBase;
using FSCRLib.TaskInfo.Version2;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	using Hash = Hashtable;

	/// <summary>
	/// Filter checks given FSChangeElem objects with many flags compering with task options.
	/// </summary>
	public class ReportFilter
	{
		#region Filtering by Time
		/// <summary>
		/// Filters by time all FSAccessElem objects contained in given collection.
		/// </summary>
		/// <param name="accessesList">Collection of FSAccessElem.</param>
		/// <param name="fromDate">Start of time interval. Accesses happend before this time will be removed.</param>
		/// <param name="toDate">End of time interval. Accesses happend after this time will be removed.</param>
		/// <param name="filterSystem">Indicates whether accesses happend without recording the user name will be filtered.</param>
		public void FilterByTime(List<FSAccessElem> accessesList, DateTime fromDate, DateTime toDate, bool filterSystem)
		{
			// Survivors are gathered first and copied back so the list is never changed while
			// being enumerated.
			List<FSAccessElem> accessesToRetain = new List<FSAccessElem>();
	
			foreach(FSAccessElem fsae in accessesList)
			{
				FSAccessElem fsaeToRetain = FilterByTime(fsae, fromDate, toDate, filterSystem);
				if(fsaeToRetain == null) 
					continue;
				accessesToRetain.Add(fsaeToRetain);
			}
			accessesList.Clear();
			accessesList.AddRange(accessesToRetain);
		}
		
		/// <summary>
		/// Filters by time given FSAccessElem.
		/// </summary>
		/// <param name="fsae">FSAccessElem to filter.</param>
		/// <param name="fromDate">Start of time interval. Accesses happend before this time will be removed.</param>
		/// <param name="toDate">End of time interval. Accesses happend after this time will be removed.</param>
		/// <param name="filterSystem">Indicates whether accesses happend without recording the user name will be filtered.</param>
		/// <returns>Filtered FSAccessElem.</returns>
		public FSAccessElem FilterByTime(FSAccessElem fsae, DateTime fromDate, DateTime toDate, bool filterSystem)
		{
			// An access with no recorded time string is kept untouched unless system events are
			// filtered.
			if(string.IsNullOrEmpty(fsae.GetWhenAccessedString(false)) &&
				!filterSystem) return fsae;

			//filter by time
			foreach(DictionaryEntry de in (Hashtable)fsae.hWhenChanged.Clone())
			{			
				DateTime whenAccessed = (DateTime)de.Key;
				// Both bounds are inclusive; only times strictly outside the range are dropped.
				if(whenAccessed < fromDate || whenAccessed > toDate)
					fsae.hWhenChanged.Remove(de.Key);
			}

			// The access survives only while at least one timestamp remains in range; the element
			// itself is modified in place.
			if(fsae.hWhenChanged.Count == 0) return null;
			return fsae;
		}

		/// <summary>
		/// Filters by time all FSChangeElem objects contained in given collection.
		/// </summary>
		/// <param name="changesList">Collection of FSChangeElem objects.</param>
		/// <param name="fromDate">Start of time interval. Changes happend before this time will be removed.</param>
		/// <param name="toDate">End of time interval. Changes happend after this time will be removed.</param>
		/// <param name="filterSystem">Indicates whether changes happend without recording the user name will be filtered.</param>
		public void FilterByTime(List<FSChangeElem> changesList, DateTime fromDate, DateTime toDate, bool filterSystem)
		{
			List<FSChangeElem> changesToRetain = new List<FSChangeElem>();

			foreach(FSChangeElem fsce in changesList)
			{
				FSChangeElem fsceToRetain = FilterByTime(fsce, fromDate, toDate, filterSystem);
				if(fsceToRetain == null) 
					continue;
				changesToRetain.Add(fsceToRetain);
			}
			changesList.Clear();
			changesList.AddRange(changesToRetain);
		}

		/// <summary>
		/// Filters by time given FSChangeElem.
		/// </summary>
		/// <param name="fsce">FSChangeElem to filter.</param>
		/// <param name="fromDate">Start of time interval. Changes happend before this time will be removed.</param>
		/// <param name="toDate">End of time interval. Changes happend after this time will be removed.</param>
		/// <param name="filterSystem">Indicates whether changes happend without recording the user name will be filtered.</param>
		/// <returns>Filtered FSChangeElem.</returns>
		public FSChangeElem FilterByTime(FSChangeElem fsce, DateTime fromDate, DateTime toDate, bool filterSystem)
		{
			// The main timestamp in range keeps the event, as does an event with no user name when
			// system events are not filtered.
			if((fsce.when >= fromDate && fsce.when <= toDate) ||
				(!filterSystem && string.IsNullOrEmpty(fsce.GetWhoChangedString(false))))
				return fsce;

			// Otherwise any detail timestamp inside the inclusive range is enough to keep the
			// whole event.
			foreach(FSChangeDetails det in fsce.arrDetails)
			{
				if(det.when >= fromDate)
				{
					if(det.when <= toDate)
					{
						return fsce;
					}
				}
			}

			return null;
		}	
		#endregion

		#region Filtering By Flags
		/// <summary>
		/// Filters by event type and failure flag all FSAccessElem objects contained in given collection.
		/// </summary>
		/// <param name="accessesList">Collection of FSAccessElem objects.</param>
		/// <param name="reportFlags">Flag of successful result of a access-event from options.</param>
		public void FilterAccessesByFlags(List<FSAccessElem> accessesList, ReportOptions reportFlags)
		{
			List<FSAccessElem> accessesToRetain = new List<FSAccessElem>();

			foreach(FSAccessElem fsae in accessesList)
			{
				if(!FilterAccessesByFlags(fsae, reportFlags)) continue;
				accessesToRetain.Add(fsae);
			}
			accessesList.Clear();
			accessesList.AddRange(accessesToRetain);
		}
		
		/// <summary>
		/// Filters by event type and failure flag given FSAccessElem.
		/// </summary>
		/// <param name="fsae">FSAccessElem to filter.</param>
		/// <param name="reportFlags">Flag of failure result of a access-event from options.</param>
		/// <returns>True if current FSAccessElem event type satisfies options.</returns>
		public bool FilterAccessesByFlags(FSAccessElem fsae, ReportOptions reportFlags)
		{
			// if current event type is successful and bit of flag shows successful events
			if(fsae.etEventType == EventType.etSuccess && (reportFlags & ReportOptions.br_SuccessAccess) != 0)
			{
				return true;
			}
			// if current event type is not successful and bit of flag shows failures
			if(fsae.etEventType == EventType.etFailure && ((int)reportFlags & (int)ReportOptions.br_FailureAccess) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Filters by event type and failure flag all FSChangeElem objects contained in given collection.
		/// </summary>
		/// <param name="changesList">Collection of FSChangeElem objects.</param>
		/// <param name="reportFlags">Flag of successful result of a change-event from options.</param>
		public void FilterChangesByFlags(List<FSChangeElem> changesList, ReportOptions reportFlags)
		{
			List<FSChangeElem> changesToRetain = new List<FSChangeElem>();
			
			foreach(FSChangeElem fsce in changesList)
			{
				if(!FilterChangesByFlags(fsce, reportFlags)) continue;
				changesToRetain.Add(fsce);
			}
			changesList.Clear();
			changesList.AddRange(changesToRetain);
		}

		/// <summary>
		/// Filters by event type and failure flag given FSChangeElem.
		/// </summary>
		/// <param name="fsce">FSChangeElem to filter.</param>
		/// <param name="reportFlags">Flag of successful result of a change-event from options.</param>
		/// <returns>True if current FSChangeElem event type satisfies options.</returns>
		public bool FilterChangesByFlags(FSChangeElem fsce, ReportOptions reportFlags)
		{
			// if current event type is successful and bit of flag shows successful events
			if(fsce.ctEventType == EventType.etSuccess && (reportFlags & ReportOptions.cr_SuccessChange) != 0)
			{
				return true;
			}
			// if current event type is not successful and bit of flag shows failures
			if(fsce.ctEventType == EventType.etFailure && ((int)reportFlags & (int)ReportOptions.cr_FailureChange) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Filters by event type and failure flag all FSAccessElem objects contained in given collection.
		/// </summary>
		/// <param name="accessesList">Collection of FSAccessElem objects.</param>
		/// <param name="taskInfo">CTaskInfo container containing options which used for filtering.</param>
		public void FilterAccessesByFlags(List<FSAccessElem> accessesList, CTaskInfo taskInfo)
		{
			List<FSAccessElem> accessesToRetain = new List<FSAccessElem>();
			
			foreach(FSAccessElem fsae in accessesList)
			{
				// Options are read for every element, so a change in the task during the loop
				// takes effect for later elements.
				ReportOptions flag = taskInfo.ReportOptions;
				if(!FilterAccessesByFlags(fsae, flag)) continue;
				accessesToRetain.Add(fsae);
			}
			accessesList.Clear();
			accessesList.AddRange(accessesToRetain);
		}
		
		/// <summary>
		/// Filters by event type and failure flag all FSChangeElem objects contained in given collection.
		/// </summary>
		/// <param name="changesList">Collection of FSChangeElem objects.</param>
		/// <param name="taskInfo">CTaskInfo container containing options which used for filtering.</param>
		public void FilterChangesByFlags(List<FSChangeElem> changesList, CTaskInfo taskInfo)
		{
			List<FSChangeElem> changesToRetain = new List<FSChangeElem>();

			foreach(FSChangeElem fsce in changesList)
			{
				ReportOptions flag = taskInfo.ReportOptions;
				if(!FilterChangesByFlags(fsce, flag)) continue;
				changesToRetain.Add(fsce);
			}
			changesList.Clear();
			changesList.AddRange(changesToRetain);
		}
		#endregion

		#region Double Report Remover
		/// <summary>
		/// Removes failure FSChangeElem objects reported twice in the same folder by the same users.
		/// </summary>
		/// <param name="changesList">Collection of FSChangeElem objects.</param>
		public void FilterChangesDoubleReport(List<FSChangeElem> changesList)
		{
			// The count is cached and adjusted by hand because elements are removed from the list
			// during the scan.
			int numInCol = changesList.Count;
			for(int i = 0; i < numInCol; i++)
			{
				FSChangeElem fsc1 = (FSChangeElem)changesList[i];
				// Only failure events are compared, and only with later ones, so each pair is
				// checked once.
				if(fsc1.ctEventType == EventType.etFailure)
				{
					try
					{
						for(int j = i + 1; j < numInCol; j++)
						{
							FSChangeElem fsc2 = (FSChangeElem)changesList[j];
							// Users must match in both keys and values, and both paths must share
							// the same parent directory.
							if(fsc1.ctEventType == fsc2.ctEventType &&
								EqualsHash(fsc1.hWhoChanged, fsc2.hWhoChanged) && 
                                FileInfoU.GetDirectoryName(fsc1.strObjectPath) == FileInfoU.GetDirectoryName(fsc2.strObjectPath))
							{
								// The longer path is removed and the shorter one kept; on equal
								// length the later element goes.
								if(fsc1.strObjectPath.Length > fsc2.strObjectPath.Length)
								{
									changesList.RemoveAt(i);
								}
								else
								{
									changesList.RemoveAt(j);
								}
								// Stepping both indexes back and breaking restarts the scan of
								// this position, whether the removed item was the current one or a
								// later one.
								i--;
								j--;
								numInCol--;
								break;
							}
						}
					}
					catch(Exception)
					{
					}
				}
			}
		}

		#endregion

		#region Hashtables Comparing
		/// <summary>
		/// Compares all keys and all values contained in both given Hashtable objects.
		/// </summary>
		/// <param name="h1">Hashtable object to compare.</param>
		/// <param name="h2">Hashtable object to compare.</param>
		public static bool EqualsHash(Hash h1, Hash h2)
		{
			// Values compare by their string form, so values of different types with equal text
			// count as equal.
			if(h1.Count != h2.Count)
				return false;

			foreach(DictionaryEntry myEntry in h1)
			{
				//check key
				if(!h2.ContainsKey(myEntry.Key))
					return false;

				//check value
				if(myEntry.Value.ToString() != h2[myEntry.Key].ToString())
					return false;
			}
			return true;
		}
	
		/// <summary>
		/// Compares all keys contained in both given Hashtable objects.
		/// </summary>
		/// <param name="h1">Hashtable object to compare.</param>
		/// <param name="h2">Hashtable object to compare.</param>
		public static bool EqualsHashKeys(Hash h1, Hash h2)
		{
			// Only keys are compared; equal key sets with different values still match.
			if(h1.Count != h2.Count)
				return false;
			
			foreach(DictionaryEntry myEntry in h1)
				//check key
				if(!h2.ContainsKey(myEntry.Key))
					return false;

			return true;
		}
		#endregion

		/// <summary>
		/// Orders FSChangeElem objects by timestamp, newest first.
		/// </summary>
		private sealed class DescendingTimeComparer : IComparer<FSChangeElem>
		{
			public int Compare(FSChangeElem x, FSChangeElem y)
			{
				// The arguments are swapped to sort newest first.
				return DateTime.Compare(y.when, x.when);
			}
		}
	}
}
