using System;
using System.Security.Cryptography;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.DatabaseManagement;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	/// <summary>
	/// Filter for data stream which deletes elements not in given time interval.
	/// </summary>
	public class TimeFilter<T> : AlteringFilter<T>
	{
		#region Class Fields

		DateTime fromDate;
		DateTime toDate;
		bool filterSystem;
		ReportFilter rf = new ReportFilter();
		#endregion

		/// <summary>
		/// Defines time interval for filtering.
		/// </summary>
		/// <param name="fromDate">Start of time interval. Objects events happend before this time will be removed.</param>
		/// <param name="toDate">End of time interval. Objects events happend after this time will be removed.</param>
		/// <param name="filterSystem">Indicates if system objects will be removed.</param>
		public TimeFilter(DateTime fromDate, DateTime toDate, bool filterSystem)
		{
			this.fromDate = fromDate;
			this.toDate = toDate;
			this.filterSystem = filterSystem;
		}

		/// <summary>
		/// Removes event if event happened not in defined time interval
		/// </summary>
		/// <param name="t">FSChangeElem or FSAccessElem object.</param>
		/// <returns>True if event was retained, otherwise - false.</returns>
		protected override bool Mangle(ref T t)
		{
			// T is checked at run time; any type other than the two event types is always dropped.
			if(typeof(T) == typeof(FSChangeElem))
			{
				// The double cast through object is needed to convert between the generic
				// parameter and the concrete type.
				T filtered = (T)(object)rf.FilterByTime((FSChangeElem)(object)t, fromDate, toDate, filterSystem);
				if((object)filtered != null)
				{
					t = filtered;
					return true;
				}
			}
			else if(typeof(T) == typeof(FSAccessElem))
			{
				T filtered = (T)(object)rf.FilterByTime((FSAccessElem)(object)t, fromDate, toDate, filterSystem);
				if((object)filtered != null)
				{
					t = filtered;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Resets the state of filter.
		/// </summary>
		protected override void Reset(){}
	}
}
