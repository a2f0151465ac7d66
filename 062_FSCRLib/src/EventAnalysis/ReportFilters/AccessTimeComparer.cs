/*
 * Compares access records like AccessComparer, with an added time window: when both records carry
 * exactly one change time, they count as equal only if those times are less than the given
 * interval apart, measured in ticks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement;
using FSCRLib.tagTraceFunctions;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class AccessTimeComparer : IEqualityComparer<FSAccessElem>
	{
		public AccessTimeComparer(long interval)
		{
			this._interval = interval;
		}

		public bool Equals(FSAccessElem x, FSAccessElem y)
		{
			if (x == null || y == null)
			{
				return false;
			}
			try
			{
				if (x.etEventType != y.etEventType || !string.Equals(x.WhoChanged, y.WhoChanged, StringComparison.OrdinalIgnoreCase) || !string.Equals(x.strObjectPath, y.strObjectPath, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				ArrayList xTimes = new ArrayList(x.hWhenChanged.Keys);
				ArrayList yTimes = new ArrayList(y.hWhenChanged.Keys);
				if (xTimes.Count == 1)
				{
					if (yTimes.Count == 1)
					{
						// With an interval of 10,000,000 ticks, times half a second apart match
						// and times exactly one second apart do not. Records with zero or several
						// times skip this test.
						if (Math.Abs(((DateTime)xTimes[0]).Ticks - ((DateTime)yTimes[0]).Ticks) >= this._interval)
						{
							return false;
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public int GetHashCode(FSAccessElem obj)
		{
			// Times are left out of the hash, so records within the window land in the same bucket
			// and reach Equals.
			int hashCode = ((int)obj.etEventType ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.WhoChanged ?? string.Empty)) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath ?? string.Empty);
			return hashCode.GetHashCode();
		}

		private long _interval;
	}
}
