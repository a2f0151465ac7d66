using System.Linq;
using Ellavan.SQLA.Common.ErrorReporting.Common;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    /// <summary>
    /// Makes an event's text: its id, the managed object it concerns, then its values, one a line.
    /// </summary>
    public sealed class EventMessageFactory : IEventMessageFactory
    {
        private static readonly EventMessageFactory Instance = new EventMessageFactory();

        private EventMessageFactory()
        {
        }

        public static IEventMessageFactory GetInstance()
        {
            return Instance;
        }

        public string GetMessage(Event ev)
        {
            var lines = new[] { ev.LorveraEventId.ToString(), ev.ManagedObject }
                .Concat(ev.Parameters ?? new string[0])
                .Where(line => !string.IsNullOrEmpty(line));
            return string.Join("\r\n", lines);
        }
    }
}
