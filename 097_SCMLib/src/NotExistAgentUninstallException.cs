using System;

namespace SCMLib
{
    /// <summary>
    /// The agent could not be removed from a server because it is not installed there.
    /// </summary>
    public class NotExistAgentUninstallException : Exception
    {
        public NotExistAgentUninstallException(string message)
            : base(message)
        {
        }
    }
}
