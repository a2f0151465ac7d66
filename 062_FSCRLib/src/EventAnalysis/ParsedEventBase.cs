using System;
using System.Security.Principal;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.DatabaseManagement.EventData;
using System.Xml.Serialization;

namespace FSCRLib.EventAnalysis
{
    /// <summary>
    /// Abstract class that represents base parsed event class which could create the parsed event classes itself
    /// </summary>
    [Serializable()]
    public abstract class ParsedEventBase : IEvent
    {
        private DateTime time;
        private EventType etValue;
        private int eventId;

        /// <summary>
        /// Init object from the line to the state according to its format
        /// </summary>
        /// <param name="line">line to set</param>
        public abstract void SetLine(string line);

        /// <summary>
        /// Event timestamp
        /// </summary>
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// event condition or action
        /// </summary>
        public EventType ETValue
        {
            get { return etValue; }
            set { etValue = value; }
        }

        /// <summary>
        /// Numeric id of event condition or action
        /// </summary>
        public int EventId
        {
            get { return eventId; }
            set { eventId = value; }
        }
    }
}
