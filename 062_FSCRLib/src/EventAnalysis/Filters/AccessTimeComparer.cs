/*
 * Treats two access events as the same when they match on change type, object path and user,
 * ignoring case, and also fall in the same second according to ChangeTimeComparer.SameSecond.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis.Filters
{
	internal class AccessTimeComparer : IEqualityComparer<FsEvent>
	{
		#region IEqualityComparer<FsEvent> Members

		public bool Equals(FsEvent x, FsEvent y)
		{
			if ((x == null) || (y == null))
			{
				return false;
			}
			if (object.ReferenceEquals(x, y))
			{
				return true;
			}
			try
			{
				// Only x is tested for IsAccess, so a non-access x matches nothing but itself.
				if (!x.IsAccess || x.ChangeType != y.ChangeType || 
					!StringComparer.OrdinalIgnoreCase.Equals(x.ObjectPath, y.ObjectPath) ||
					!StringComparer.OrdinalIgnoreCase.Equals(x.Who, y.Who)
					)
				{
					return false;
				}
				if (!ChangeTimeComparer.SameSecond(x.When, y.When))
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(TraceLevel.Level100, "Comparer exception {0}", ex);
				return false;
			}
			return true;
		}

		public int GetHashCode(FsEvent obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("args");
			}
			// Time is left out of the hash, so events from different seconds share a bucket and
			// are told apart only by Equals.
			return
				 ((int)obj.ChangeType) ^
				 StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectPath ?? string.Empty) ^
				 StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Who ?? string.Empty);
		}

		#endregion
	}
}
