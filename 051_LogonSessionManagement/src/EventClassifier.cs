/*
 * Sorts a parsed event log record into Logon, Logoff or Unknown by looking up its event ID in two
 * fixed ID lists; a null record throws.
 */
using LogonSessionManagement.Events;
using LogonSessionManagement.Interfaces;
using System;
using System.Linq;

internal sealed class EventClassifier : IEventTypeResolver<EventLogRecord>
{
    static uint[] logonEventID = { 4624 };
    static uint[] logoffEventID = { 4647, 4634 };
    public EventType ResolveEventType(EventLogRecord src)
    {
        if (src == null)
            throw new ArgumentNullException("EventLogRecord");

        if (logonEventID.Contains(src.EventID))
            return EventType.Logon;

        if (logoffEventID.Contains(src.EventID))
            return EventType.Logoff;

        // Any ID found in neither list ends up here.
        return EventType.Unknown;
    }
}
