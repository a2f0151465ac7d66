/*
 * Treats two object-access events as equal when their HandleId values match; a null on either side
 * compares unequal.
 */
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Events.ObjectAccess
{
	internal class OaByHandleComparer<T> : IEqualityComparer<T> where T : IOaEvent
	{
		public bool Equals(T a, T b)
		{
			if (a == null || b == null)
			{
				return false;
			}
			return a.HandleId == b.HandleId;
		}

		public int GetHashCode(T a)
		{
			return a.HandleId.GetHashCode();
		}
	}
}
