using System.Diagnostics;
using Ellavan.SQLA.Common.ErrorReporting.Common;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    /// <summary>
    /// Writes events to the event log under the SQLA source, with the event's id and the text the
    /// message factory makes.
    /// </summary>
    public sealed class EventLogListener : IEventListener
    {
        public const string SourceName = "SQLA";

        private readonly IEventMessageFactory messageFactory;

        public EventLogListener(IEventMessageFactory messageFactory)
        {
            this.messageFactory = messageFactory;
        }

        public void WriteEvent(Event ev)
        {
            EventLog.WriteEntry(SourceName, messageFactory.GetMessage(ev), EntryType(ev.Type), (int)ev.LorveraEventId);
        }

        private static EventLogEntryType EntryType(int type)
        {
            switch (type)
            {
                case 1:
                    return EventLogEntryType.Warning;
                case 2:
                    return EventLogEntryType.Error;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
