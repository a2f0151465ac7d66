using System;
using System.Collections.Generic;

namespace SCMLib.Agent.PlanConfig
{
    public enum TransitionMode
    {
    }
}
