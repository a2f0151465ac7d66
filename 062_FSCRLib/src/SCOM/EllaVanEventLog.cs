using System;
using System.Diagnostics;

namespace FSCRLib.SCOM
{
    /// <summary>
    /// Offers some methods to handle the event log.
    /// </summary>
    public class EllaVanEventLog : IEllaVanEventLog
    {
        public enum EntryType { Information = 0, Warning = 1, Error = 2 }
        /// <summary>
        /// Checks whether a source is registered in the event log.
        /// A little odd implementation, but was the only way at that time to make it work
        /// </summary>
        /// <param name="srcName">The name of the source.</param>
        /// <param name="logName">The name of the log where the source shall be registered.</param>
        /// <exception cref="InvalidOperationException">The source is not registered in the specified log.</exception>
        public void CheckSource(string srcName, string logName)
        {
            StringComparer stringComparer = StringComparer.OrdinalIgnoreCase;
            // "." stands for the local machine; log names are compared without regard to case.
            if (!stringComparer.Equals(EventLog.LogNameFromSourceName(srcName, "."), logName))
            {
                throw new System.InvalidOperationException();
            }
        }
        
        /// <summary>
        /// Tries up to five times; after each failure every parameter is shortened, and the limit
        /// is halved for the next try: 31839, then 15919, 7959, 3979. Any failure counts, not only
        /// length errors, and if all tries fail the event is dropped silently.
        /// </summary>
        private static void WriteEventWithFallback(string eventSource, EventInstance instance, string[] parameters)
        {
            object[] values = null;
            int maxTries = 5;
            int maxStrLength = 31839;
            for (int i = 0; i < maxTries; i++)
            {
                try
                {
                    // The array is reassigned every try, so a retry writes the parameters as they
                    // were just shortened.
                    values = parameters;
                    EventLog.WriteEvent(eventSource, instance, values);
                    break;
                }
                catch
                {
                    parameters = TrimToLength(parameters, maxStrLength);
                    maxStrLength = maxStrLength / 2;
                }
            }
        }

        /// <summary>
        /// Shortens the caller's array in place and marks each cut string with "..."; a string over
        /// the limit ends up exactly length characters long. Needs length of at least 3 and no null
        /// entries.
        /// </summary>
        private static string[] TrimToLength(string[] parameters, int length)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].Length > length)
                {
                    parameters[i] = parameters[i].Remove(length - 3);
                    parameters[i] += @"...";
                }
            }
            return parameters;
        }

        /// <summary>
        /// Write an event to the event log.
        /// </summary>
        /// <param name="eventSource">an already registered source for events</param>
        /// <param name="eventID">ID of the event</param>
        /// <param name="eventType">type of the event (Information, Error, Warning)</param>
        /// <param name="parameters">additional parameters of the event</param>
        public void WriteEventWithParams(string eventSource, int eventID, int eventCategory, EventLogEntryType eventType, string[] parameters)
        {
            // The event ID is widened to long because that is what EventInstance takes.
            EventInstance instance = new EventInstance((long)eventID, eventCategory, eventType);

            WriteEventWithFallback(eventSource, instance, parameters);
        }
    }
}
