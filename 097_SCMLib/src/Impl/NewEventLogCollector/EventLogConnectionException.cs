using System;
using System.Collections.Generic;

namespace SCMLib.Impl.NewEventLogCollector
{
    /// <summary>
    /// A server's event log could not be connected to; equal messages count as the same failure.
    /// </summary>
    public class EventLogConnectionException : Exception
    {
        public EventLogConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
