/*
 * Treats two PlanServer values as equal when their server names match ignoring case and their plan
 * ids match exactly. The hash XORs the matching per-field hashes, so equal pairs always hash
 * alike.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl.Queue
{
    internal class PlanServerComparer : IEqualityComparer<PlanServer>
    {
        public bool Equals(PlanServer x, PlanServer y)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(x.ServerName, y.ServerName) &&
                   StringComparer.Ordinal.Equals(x.MonitoringPlanId, y.MonitoringPlanId);
        }

        public int GetHashCode(PlanServer obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ServerName) ^
                   StringComparer.Ordinal.GetHashCode(obj.MonitoringPlanId);
        }
    }
}
