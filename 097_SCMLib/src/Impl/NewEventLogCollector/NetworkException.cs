using System;

namespace SCMLib.Impl.NewEventLogCollector
{
    /// <summary>
    /// The event log of a server could not be read because the connection failed.
    /// </summary>
    public class NetworkException : Exception
    {
        public NetworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
