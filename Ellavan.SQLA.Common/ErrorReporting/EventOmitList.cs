using System.Collections.Generic;
using Ellavan.SQLA.Common.ErrorReporting.Common;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    /// <summary>
    /// The events not to be written: by id, or by the text the message factory makes of them.
    /// </summary>
    public sealed class EventOmitList
    {
        private readonly IEventMessageFactory messageFactory;
        private readonly HashSet<LorveraEventId> omittedIds = new HashSet<LorveraEventId>();
        private readonly HashSet<string> omittedMessages = new HashSet<string>();

        public EventOmitList(IEventMessageFactory messageFactory)
        {
            this.messageFactory = messageFactory;
        }

        public void Add(LorveraEventId id)
        {
            lock (omittedIds)
                omittedIds.Add(id);
        }

        public void Add(string message)
        {
            lock (omittedIds)
                omittedMessages.Add(message);
        }

        public bool IsOmitted(Event ev)
        {
            lock (omittedIds)
                return omittedIds.Contains(ev.LorveraEventId) || omittedMessages.Contains(messageFactory.GetMessage(ev));
        }
    }
}
