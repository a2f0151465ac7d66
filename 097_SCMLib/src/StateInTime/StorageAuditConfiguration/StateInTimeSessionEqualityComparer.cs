/*
 * Treats two session records as equal when their SessionDateTime values match, ignoring
 * Identificator, so sets and Distinct keep one session per timestamp.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
	public class StateInTimeSessionEqualityComparer : IEqualityComparer<StateInTimeSessionInfo>
	{
		public bool Equals(StateInTimeSessionInfo x, StateInTimeSessionInfo y)
		{
			// Both arguments are dereferenced, so neither may be null.
			return x.SessionDateTime.Equals(y.SessionDateTime);
		}

		public int GetHashCode(StateInTimeSessionInfo obj)
		{
			return obj.SessionDateTime.GetHashCode();
		}
	}
}
