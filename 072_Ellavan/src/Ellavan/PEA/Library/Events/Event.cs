/*
 * Represents one event log entry as an id, an entry type and insertion strings. Static factories
 * build each entry the program writes by pairing a fixed id constant with its type and parameters.
 * Factories that take an exception fold its message into a single parameter, and target variants
 * put the target name before it. The completion factory picks one of three ids from the run's
 * error and warning flags.
 */
using System;
using System.Diagnostics;

namespace Ellavan.PEA.Library.Events
{
    public class Event
    {
        private int _id;
        private EventLogEntryType _type;
        /// <summary>
        /// Insertion strings for the entry; every factory sets an array, empty when there is
        /// nothing to insert.
        /// </summary>
        private string[] _parameters;

        public int Id
        {
            get { return this._id; }

            set { this._id = value;  }
        }

        public EventLogEntryType Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        public string[] Parameters
        {
            get { return this._parameters; }
            set { this._parameters = value; }
        }

        public static Event GetStartTaskEvent()
        {
            Event evt = new Event();
            evt.Id = StartTaskEventId;
            evt.Parameters = new string[] { };
            evt.Type = EventLogEntryType.Information;

            return evt;
        }

        public static Event GetErrorEvent(string message, Exception ex)
        {
            Event evt = new Event();
            evt.Id = CommonErrorEventId;
            evt.Parameters = new[] { GetExceptionMessage(message, ex) };
            evt.Type = EventLogEntryType.Error;

            return evt;
        }
        
        /// <summary>
        /// Uses FatalWarningEventId with the Error entry type, so EventWriter sets its error flag
        /// for this entry.
        /// </summary>
        public static Event GetFatalWarningEventEvent(string message, Exception ex)
        {
            Event evt = new Event();
            evt.Id = FatalWarningEventId;
            evt.Parameters = new[] { GetExceptionMessage(message, ex) };
            evt.Type = EventLogEntryType.Error;

            return evt;
        }

        /// <summary>
        /// Parameters are ordered with the target first, then the combined message.
        /// </summary>
        public static Event GetTargetWarningEvent(string target, string message, Exception ex)
        {
            Event evt = new Event();
            evt.Id = TargetWarningEventId;
            evt.Parameters = new[] { target, GetExceptionMessage(message, ex) };
            evt.Type = EventLogEntryType.Warning;

            return evt;
        }

        public static Event GetTargetErrorEvent(string target, string message, Exception ex)
        {
            Event evt = new Event();
            evt.Id = TargetErrorEventId;
            evt.Parameters = new[] { target, GetExceptionMessage(message, ex) };
            evt.Type = EventLogEntryType.Error;

            return evt;
        }

        /// <summary>
        /// Errors win over warnings: (true, true) gives TaskCompletedWithErrorsId as Error, (false,
        /// true) gives the warnings id as Warning, and (false, false) gives the success id as
        /// Information.
        /// </summary>
        public static Event GetTaskCompletedEvent(bool wasErrors, bool wasWarnings)
        {
            if(wasErrors)
            {
                Event evt = new Event();
                evt.Id = TaskCompletedWithErrorsId;
                evt.Parameters = new string[] { };
                evt.Type = EventLogEntryType.Error;

                return evt;
            }
            
            if(wasWarnings)
            {
                Event evt = new Event();
                evt.Id = TaskCompletedWithWarningsEventId;
                evt.Parameters = new string[] { };
                evt.Type = EventLogEntryType.Warning;

                return evt;
            }

            {
                Event evt = new Event();
                evt.Id = TaskCompletedSuccessfullyEventId;
                evt.Parameters = new string[] { };
                evt.Type = EventLogEntryType.Information;

                return evt;
            }
        }

        /// <summary>
        /// Returns the message alone when there is no exception; otherwise it appends a CRLF and
        /// the exception's Message only, without its type or stack trace.
        /// </summary>
        private static string GetExceptionMessage(string x, Exception y)
        {
            if(y == null)
                return x;

            return String.Format("{0}\r\n{1}", x, y.Message);
        }

        public const int TargetWarningEventId = 2001;
        public const int TargetErrorEventId = 2002;
        public const int CommonErrorEventId = 2004;
        public const int FatalWarningEventId = 2005;
        public const int StartTaskEventId = 2010;
        public const int TaskCompletedSuccessfullyEventId = 2011;
        public const int TaskCompletedWithWarningsEventId = 2012;
        public const int TaskCompletedWithErrorsId = 2013;

        /// <summary>
        /// Category that EventWriter passes for every entry, whatever its id.
        /// </summary>
        public const int CommonCategoryId = 1;
    }
}
