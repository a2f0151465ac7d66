using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.Common.ErrorReporting.Cache;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.StateProvider;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    /// <summary>
    /// Keeps the run's events. Each goes to the event log unless the omit list holds it or the
    /// cache has seen it within its time frame (the errors throttling).
    /// </summary>
    public sealed class HealthProvider : IHealthProvider
    {
        private readonly IEventListener listener;
        private readonly EventOmitList omitList;
        private readonly List<Event> events = new List<Event>();
        private IEventsCache cache;

        public HealthProvider(IEventListener listener, EventOmitList omitList)
        {
            this.listener = listener;
            this.omitList = omitList;
        }

        public event EventHandler<EventAddingEventArgs> EventAdding;

        public bool HasErrors
        {
            get { lock (events) return events.Any(e => e.Type == 2); }
        }

        public bool HasWarnings
        {
            get { lock (events) return events.Any(e => e.Type == 1); }
        }

        public void AddEvent(Event ev)
        {
            lock (events)
                events.Add(ev);
            EventAdding?.Invoke(this, new EventAddingEventArgs(ev));
            if (omitList != null && omitList.IsOmitted(ev))
                return;
            if (cache != null && !cache.Register(ev))
                return;
            listener?.WriteEvent(ev);
        }

        public IList<Event> GetAllEvents()
        {
            lock (events)
                return events.ToList();
        }

        /// <summary>
        /// The run's events of the targets and tasks the state holds as not normal (all events when
        /// there is no state).
        /// </summary>
        public IList<Event> GetAllEvents(TaskState state)
        {
            if (state == null || state.State == State.None)
                return GetAllEvents();
            var troubled = new HashSet<string>(state.Targets.Where(t => t.State != State.None).Select(t => t.Name),
                StringComparer.OrdinalIgnoreCase);
            lock (events)
                return events.Where(e => e.Target == null || troubled.Contains(e.Target)).ToList();
        }

        public void InitCache(IEventsCache cache)
        {
            this.cache = cache;
        }

        public void ResetCache()
        {
            cache?.Reset();
        }
    }
}
