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
    }
}
