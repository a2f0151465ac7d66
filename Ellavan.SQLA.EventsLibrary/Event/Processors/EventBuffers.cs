using System;
using System.Collections.Generic;
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    public interface IEventBuffer
    {
        void Add(SqlEvent ev);

        /// <summary>The events kept since the last call, in order; the buffer is emptied.</summary>
        IList<SqlEvent> TakeEvents();
    }

    /// <summary>
    /// Passes every event on.
    /// </summary>
    public sealed class SimpleEventBuffer : IEventBuffer
    {
        private readonly List<SqlEvent> events = new List<SqlEvent>();

        public void Add(SqlEvent ev)
        {
            events.Add(ev);
        }

        public IList<SqlEvent> TakeEvents()
        {
            var result = new List<SqlEvent>(events);
            events.Clear();
            return result;
        }
    }

    /// <summary>
    /// Folds an event into an equal one that started within the interval before it (counting it).
    /// </summary>
    public sealed class MergeEventBuffer : IEventBuffer
    {
        private readonly TimeSpan interval;
        private readonly IEqualityComparer<SqlEvent> comparer;
        private readonly List<SqlEvent> events = new List<SqlEvent>();

        public MergeEventBuffer(TimeSpan interval, IEqualityComparer<SqlEvent> comparer)
        {
            this.interval = interval;
            this.comparer = comparer;
        }

        public void Add(SqlEvent ev)
        {
            var merged = events.FindLast(e => comparer.Equals(e, ev) && ev.StartTime - e.StartTime < interval);
            if (merged != null)
                merged.Count += ev.Count;
            else
                events.Add(ev);
        }

        public IList<SqlEvent> TakeEvents()
        {
            var result = new List<SqlEvent>(events);
            events.Clear();
            return result;
        }
    }

    /// <summary>
    /// Two events are equal when they are of one class and success, by one account from one
    /// workstation and application, on one object.
    /// </summary>
    public sealed class SqlEventEqualityComparer : IEqualityComparer<SqlEvent>
    {
        public bool Equals(SqlEvent x, SqlEvent y)
        {
            if (x == null || y == null)
                return x == y;
            return x.EventClass == y.EventClass && x.Success == y.Success && x.Permissions == y.Permissions
                && Same(x.Account, y.Account) && Same(x.HostName, y.HostName) && Same(x.ApplicationName, y.ApplicationName)
                && Same(x.DatabaseName, y.DatabaseName) && Same(x.SchemaName, y.SchemaName) && Same(x.ObjectName, y.ObjectName);
        }

        public int GetHashCode(SqlEvent obj)
        {
            return obj.EventClass ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Account ?? string.Empty);
        }

        private static bool Same(string x, string y)
        {
            return string.Equals(x ?? string.Empty, y ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }
    }
}
