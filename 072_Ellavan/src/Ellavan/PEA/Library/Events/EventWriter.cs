/*
 * Writes Event objects to a Windows event log whose log and source names come from resource
 * strings, with ManagedObjectName placed ahead of each event's own parameters. It remembers
 * whether any Error or Warning entry was passed in, and callers can feed these flags to
 * Event.GetTaskCompletedEvent. Write failures are traced and never thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.PEA.Library;

namespace Ellavan.PEA.Library.Events
{
    public class EventWriter : IEventWriter
    {
        private readonly EventLog _eventLog;
        private bool _wasErrors = false;
        private bool _wasWarnings = false;
        private string _managedObjectName;

        public EventWriter()
        {
            this._wasErrors = false;
            this._wasWarnings = false;

            this.ManagedObjectName = "ManagedObject";
            this._eventLog = new EventLog(ResourceStrings.GetLocalizedString13()) { Source = ResourceStrings.GetLocalizedString14() };
        }

        public bool WasErrors
        {
            get { return this._wasErrors; }
        }

        public bool WasWarnings
        {
            get { return this._wasWarnings; }
        }

        public string ManagedObjectName
        {
            get { return this._managedObjectName; }
            set { this._managedObjectName = value; }
        }

        public void WriteEvent(Event @event)
        {
            try
            {
                // The flags are set before the write, so they stay true even when writing to the
                // log fails.
                if(@event.Type == EventLogEntryType.Error)
                {
                    this._wasErrors = true;
                }

                if(@event.Type == EventLogEntryType.Warning)
                {
                    this._wasWarnings = true;
                }

                EventInstance instance = new EventInstance(@event.Id,
                                                           Event.CommonCategoryId,
                                                           @event.Type);
                List<string> strings = GetStringForEvent(@event);
                this._eventLog.WriteEvent(instance, strings.ToArray());
            }
            catch(Exception ex)
            {
                Trace.TraceError("Error writing event to event log: {0}", ex);
            }
        }

        /// <summary>
        /// With the default name, parameters {target, message} become {"ManagedObject", target,
        /// message}; a null name is left out, and a null Parameters array throws here and is traced
        /// by WriteEvent.
        /// </summary>
        private List<string> GetStringForEvent(Event x)
        {
            List<string> result = new List<string>();

            if(this.ManagedObjectName != null)
            {
                result.Add(this.ManagedObjectName);
            }

            result.AddRange(x.Parameters);

            return result;
        }
    }
}
