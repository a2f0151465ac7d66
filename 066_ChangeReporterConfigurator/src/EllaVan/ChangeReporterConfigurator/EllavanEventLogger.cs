/*
 * Implements IEventLogger by sending each message both to Trace and to the Windows event log under
 * the source name from the resources. Start, end and error messages use the fixed event ids 2220,
 * 2221 and 2222.
 */
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator.Resources;

namespace EllaVan.ChangeReporterConfigurator
{
    public class EllavanEventLogger : IEventLogger
    {
        /// <summary>
        /// The trace line is written first, so it is still recorded if the event log write throws.
        /// Every EventInstance is given category 1.
        /// </summary>
        private static void LogEvent(string eventText, int eventId, EventLogEntryType entryType)
        {
            Trace.TraceInformation(@"EventID: {0}, EventType: {1}, Message: {2}", eventId.ToString(), entryType.ToString(), eventText);
            var eventLogInfo = new EventInstance(eventId, 1, entryType);
            // The text becomes the single replacement string of the event.
            var objects = new[] {eventText};
            EventLog.WriteEvent(ConfiguratorResource.EventSourceName, eventLogInfo, objects);
        }

        public void LogStart()
        {
            LogEvent(ConfiguratorResource.LogEventStartNotificationSender, 2220, EventLogEntryType.Information);
        }

        public void LogEnd()
        {
            LogEvent(ConfiguratorResource.LogEventEndNotificationSender, 2221, EventLogEntryType.Information);
        }

        public void LogError(string message)
        {
            LogEvent(message, 2222, EventLogEntryType.Error);
        }

        /// <summary>
        /// string.Format throws FormatException before anything is logged if the format refers to
        /// more arguments than args holds.
        /// </summary>
        public void LogError(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }
    }
}
