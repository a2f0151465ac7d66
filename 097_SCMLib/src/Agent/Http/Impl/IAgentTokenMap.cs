using SCMLib.Agent;
using SCMLib.Agent.PlanState.Version0;
using SCMLib.HostImpl;
using SCMLib.ServerSessions.AgentState;
using SCMLib.ServerSessions.AgentState.Version1;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace SCMLib.Agent.Http.Impl
{
    public interface IAgentTokenMap
    {
        TokenQuality CheckToken(byte[] token);
        byte[] GenerateToken(string agentId, string agentMachineName);
        bool AgentHasValidToken(string agentId);
        byte[] GenerateShortTermToken(string agentId, string agentMachineName);
    }
}
