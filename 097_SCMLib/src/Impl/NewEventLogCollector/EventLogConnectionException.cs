using System;
using System.Collections.Generic;

namespace SCMLib.Impl.NewEventLogCollector
{
    public class EventLogConnectionException
    {
    }
}
