/*
 * Error variant that adds a numeric event id, an item name and an item id, all marked as data
 * members. It can be built from raw fields or by copying an existing Error's severity, server
 * name, text and time.
 */
using System.Runtime.Serialization;
using System;

namespace SCMLib.ServerSessions
{
    [DataContract]
    [Serializable]
    public class HealthLogError: Error
    {
        /// <summary>
        /// Time is set after the chained constructor runs, because the base constructor does not
        /// take a time.
        /// </summary>
        public HealthLogError(int eventId, Error err)
            : this(eventId, err.Severity, err.ServerName, err.Text)
        {
            this.Time = err.Time;
        }
        public HealthLogError(int eventId, SeverityLevel severity, string serverName, string text)
            : base(severity, serverName, text)
        {
            this.Id = eventId;
        }
        int id = -1;
        [DataMember]
        public int Id 
        { 
            get {return this.id;} 
            set {this.id=value;}
        }
        string itemName;
        [DataMember]
        public string ItemName
        {
            get { return this.itemName; }
            set { this.itemName = value; }
        }
        string itemId;
        [DataMember]
        public string ItemId
        {
            get { return this.itemId; }
            set { this.itemId = value; }
        }
        protected HealthLogError() { }
    }
}
