using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions.AgentState
{
    public enum TokenQuality
    {
    }
}
