/*
 * Treats two access records as equal when event type, user and object path all match, with the
 * strings compared ignoring case. A null on either side, or any exception, gives false.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement;

namespace FSCRLib.EventAnalysis.ReportFilters
{
	public class AccessComparer : IEqualityComparer<FSAccessElem>
	{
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
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hashes the same three fields case-insensitively, treating null strings as empty, so any
		/// records that Equals accepts share a hash.
		/// </summary>
		public int GetHashCode(FSAccessElem obj)
		{
			int hashCode = ((int)obj.etEventType ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.WhoChanged ?? string.Empty)) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath ?? string.Empty);
			return hashCode.GetHashCode();
		}
	}
}
