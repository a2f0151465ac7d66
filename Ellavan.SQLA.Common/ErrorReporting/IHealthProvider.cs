using System;
using System.Collections.Generic;
using Ellavan.SQLA.Common.ErrorReporting.Cache;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.StateProvider;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    public class EventAddingEventArgs : EventArgs
    {
        public EventAddingEventArgs(Event ev)
        {
            Event = ev;
        }

        public Event Event { get; }
    }

    /// <summary>
    /// Collects the errors and warnings of a collector run, writes them to the event log and tells
    /// who listens of each.
    /// </summary>
    public interface IHealthProvider
    {
        event EventHandler<EventAddingEventArgs> EventAdding;

        bool HasErrors { get; }

        bool HasWarnings { get; }

        void AddEvent(Event ev);

        IList<Event> GetAllEvents();

        IList<Event> GetAllEvents(TaskState state);

        void InitCache(IEventsCache cache);

        void ResetCache();
    }
}
