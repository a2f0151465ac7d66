using System;

namespace SCMLib.EventAnalysis.Events
{
    /// <summary>
    /// Base class for all parsed events.
    /// </summary>
    [Serializable()]
    public abstract class _ParsedEventBase
    {
        /// <summary>
        /// Sets event string to this object.  Any previous data assigned to this object will be overwritten.  Event line string doesn't include trailing new line.
        /// </summary>
        /// <param name="line"></param>
        public abstract void SetLine(string line);



        /// <summary>
        /// Time of the event.
        /// </summary>
        public DateTime Time { 
        
            get 
            {
                return this._Time;  
            }
            set 
            { 
                this._Time = value; 
            } 
        }

        /// <summary>
        /// EventId of the event.
        /// </summary>
        public int EventId 
        {
            get 
            {
                return this._EventId;
            }
            set 
            {
                this._EventId = value; 
            } 
        }

        /// <summary>
        /// Source of the event.
        /// </summary>
        public string EventSource 
        { 
            get 
            {
                return this._EventSource; 
            }
            set 
            {
                this._EventSource = value; 
            } 
        }

        /// <summary>
        /// Instance of event validator.
        /// </summary>
        public static EventValidator Validator
        {
            get
            {
                return _ParsedEventBase._Validator;
            }
        }


        private DateTime _Time;
        private int _EventId;
        private string _EventSource;


        /// <summary>
        /// Represents the valid format of time written (can be different depending on system locale).  Used when parsing stored values.
        /// </summary>
        public static readonly string[] TimeWrittenFormats = new string[] { "dd.MM.yyyy H:mm:ss", "d.MM.yyyy H:mm:ss" };


        /// <summary>
        /// One validator instance is shared by every event in the process.
        /// </summary>
        private static readonly EventValidator _Validator = new EventValidator();

    }
}
