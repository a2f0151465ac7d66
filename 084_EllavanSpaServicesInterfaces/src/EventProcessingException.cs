/*
 * Server runtime exception that carries the events being processed when it was raised, so a
 * handler can see which events the failure concerns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    public class EventProcessingException : ServerRuntimeException
    {
        public EventProcessingException(string message, IEnumerable<Event> events) : base(message)
        {
            // Copies the sequence into a new list; a null sequence throws.
            Events = new List<Event>(events);
        }

        protected EventProcessingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ICollection<Event> Events { get; set; }
    }
}
