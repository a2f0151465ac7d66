/*
 * Error wrapper whose Message is always the fixed internal-error resource text. The exception text
 * passed to the constructor appears only in ToString, appended after the base output when it is
 * non-empty.
 */
using System;

namespace SCMLib.Agent
{
    /// <summary>
    /// Temporary holder for exception object.
    /// </summary>
    public class AgentOperationException : Exception
    {
        public AgentOperationException(string innerExceptionString) : base(Properties.Resources.STR_ERR_AGENT_INTERNAL_ERR)
        {
            _innerExceptionString = innerExceptionString;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_innerExceptionString))
                return base.ToString() + Environment.NewLine + _innerExceptionString;

            return base.ToString();
        }

        string _innerExceptionString;
    }
}
