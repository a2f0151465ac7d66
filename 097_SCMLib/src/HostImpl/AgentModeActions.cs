/*
 * Flag set of agent-mode actions, where Deploy | Signal gives 3.
 */
using System;

namespace SCMLib.HostImpl
{
    [Flags]
    public enum AgentModeActions
    {
        None = 0,
        Deploy = 1,
        Signal = 2
    }
}
