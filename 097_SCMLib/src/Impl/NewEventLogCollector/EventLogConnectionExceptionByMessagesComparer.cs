/*
 * Treats two EventLogConnectionException instances as equal when their Message strings match
 * ordinally and hashes them by Message, so sets and Distinct keep one exception per message.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Impl.NewEventLogCollector
{
    public class EventLogConnectionExceptionByMessagesComparer : IEqualityComparer<EventLogConnectionException>
    {
        public bool Equals(EventLogConnectionException x, EventLogConnectionException y)
        {
            return string.Equals(x.Message, y.Message);
        }

        public int GetHashCode(EventLogConnectionException obj)
        {
            return obj.Message.GetHashCode();
        }
    }
}
