using System;

namespace SCMLib.Impl
{
    /// <summary>
    /// The firewall rules a collection needs could not be read from the server's registry or are
    /// not valid.
    /// </summary>
    public class FirewallCheckException : Exception
    {
        public FirewallCheckException(string message)
            : base(message)
        {
        }
    }
}
