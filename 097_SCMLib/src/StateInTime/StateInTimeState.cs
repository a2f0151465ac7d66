using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime
{
    public enum StateInTimeState
    {
    }
}
