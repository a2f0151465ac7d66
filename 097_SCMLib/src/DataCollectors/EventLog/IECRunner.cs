/*
 * Declares one method that takes last-event records, a target directory and an error listener, and
 * returns event log files.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.DataCollectors.EventLog
{
    public interface IECRunner
    {
        ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> leiList, string saveTodir, IErrorListener errorList);
    }
}
