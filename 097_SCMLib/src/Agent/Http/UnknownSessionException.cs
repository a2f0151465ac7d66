/*
 * Exception for an unrecognised session that keeps the session id and appends it to the ToString
 * output.
 */
using SCMLib.Properties;
using System;

namespace SCMLib.Agent.Http
{
	public class UnknownSessionException : Exception
	{
		private readonly string _sessionId;

		public UnknownSessionException(string sessionId) : base(Resources.STR_ERR_AGENT_INTERNAL_ERR)
		{
			this._sessionId = sessionId;
		}

		public string SessionId
		{
			get => this._sessionId;
		}


		public override string ToString()
		{
			// A null or empty id adds nothing, so the output is just the base text.
			if (!string.IsNullOrEmpty(SessionId))
			{
				return base.ToString() + Environment.NewLine + "SessionId: " + SessionId;
			}
			return base.ToString();
		}
	}
}
