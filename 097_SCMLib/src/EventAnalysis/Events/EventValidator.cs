/*
 * Accepts an event only when its id and source pair is in ValidEvents. That set starts empty, so
 * the base class accepts nothing until a subclass adds pairs.
 */
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Events
{
    public class EventValidator
    {
        protected ICollection<QualifiedEvent> ValidEvents { get; } = new HashSet<QualifiedEvent>();

        public virtual bool IsValidEvent(int eventId, string eventSource)
        {
            return ValidEvents.Contains(new QualifiedEvent(eventId, eventSource));
        }
    }
}
