using System;
using System.Collections.Generic;

namespace SCMLib.NMC.PlanState.Version0
{
    public interface IHostPlanState
    {
    }
}
