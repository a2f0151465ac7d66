using System;

namespace SCMLib.Agent
{
    /// <summary>
    /// An agent could not be deployed, reached or answered as expected.
    /// </summary>
    public class AgentException : Exception
    {
        public AgentException()
        {
        }

        public AgentException(string message) : base(message)
        {
        }
    }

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
}
