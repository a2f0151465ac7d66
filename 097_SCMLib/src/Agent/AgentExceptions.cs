using System;

namespace SCMLib.Agent
{
    /// <summary>
    /// The agent's service is not installed on the server.
    /// </summary>
    public class AgentServiceNotFoundException : AgentException
    {
    }

    /// <summary>
    /// No authentication token is kept for the client; the agent side handles this silently.
    /// </summary>
    public class TokenNotFoundException : AgentException
    {
        public TokenNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The session with the agent is not (or no longer) usable.
    /// </summary>
    public class AgentConnectionException : AgentException
    {
        public AgentConnectionException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// The agent has too little free disk space for the work asked of it.
    /// </summary>
    public class DiskSpaceLimitsException : AgentException
    {
    }
}
