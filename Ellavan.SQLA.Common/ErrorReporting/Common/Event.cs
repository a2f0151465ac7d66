using System;

namespace Ellavan.SQLA.Common.ErrorReporting.Common
{
    /// <summary>
    /// One event-log entry: its type (0 information, 1 warning, 2 error), id, the managed object
    /// it concerns and the values its message takes.
    /// </summary>
    public class Event
    {
        public int Type { get; set; }

        public LorveraEventId LorveraEventId { get; set; }

        public string ManagedObject { get; set; }

        public string[] Parameters { get; set; }

        /// <summary>The collection task (notifier) that reported it.</summary>
        public string Task { get; set; }

        /// <summary>The server or item it concerns; null for the task as a whole.</summary>
        public string Target { get; set; }

        public string Message { get; set; }

        public DateTime Time { get; set; } = DateTime.UtcNow;
    }
}
