/*
 * Records one error reported for a server, holding a severity, text and a UTC time. It can be
 * serialized by both DataContract and XML serializers, each told about the HealthLogError subtype.
 * The public constructors chain down to the protected ones, and each layer fills in one more
 * field.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SCMLib.ServerSessions.Version2;

namespace SCMLib.ServerSessions
{
    [Serializable]
    [KnownType(typeof (HealthLogError))]
    [DataContract]
    [XmlInclude(typeof (HealthLogError))]
    public partial class Error
    {
        /// <summary>
        /// Time starts as the UTC time at construction; only this overload replaces it with the
        /// given value.
        /// </summary>
        public Error(SeverityLevel severity, string serverName, string text, DateTime time)
            : this(severity, serverName, text)
        {
            Time = time;
        }

        public Error(SeverityLevel severity, string serverName, string text)
            : this(severity, serverName)
        {
            Text = text;
        }

        protected Error(SeverityLevel severity, string serverName)
            : this()
        {
            // A null server name is stored as empty, matching the property's default.
            ServerName = serverName ?? String.Empty;
            Severity = severity;
        }

        protected Error()
        {
        }

        [DataMember]
        public string ServerName { get; set; } = String.Empty;

        /// <summary>
        /// With EmitDefaultValue false, Time is left out of DataContract output when it equals
        /// default(DateTime).
        /// </summary>
        [DataMember(IsRequired=false, EmitDefaultValue = false)]
        public DateTime Time { get; set; } = DateTime.UtcNow;

        [DataMember]
        public virtual string Text { get; set; } = String.Empty;

        [DataMember]
        public SeverityLevel Severity { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public string ToTraceString()
        {
            // Converts the stored time to local time and leaves out Severity.
            return String.Format("Time: {0}; Server: {1}; Text: {2}", Time.ToLocalTime(), ServerName, Text);
        }
    }
}
