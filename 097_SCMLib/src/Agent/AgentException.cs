using System;

namespace SCMLib.Agent
{
	/// <summary>
	/// A failure of the agent on a server (installing, updating, reaching it).
	/// </summary>
	public class AgentException : ApplicationException
	{
		public AgentException()
		{
		}

		public AgentException(string message)
			: base(message)
		{
		}

		public AgentException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
