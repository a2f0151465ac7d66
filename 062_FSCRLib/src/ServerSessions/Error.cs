using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using FSCRLib.ServerSessions;

namespace FSCRLib.ServerSessions
{
    /// <summary>
    /// Contains information about error.
    /// </summary>
    [XmlInclude(typeof (AuditError))]
    [XmlInclude(typeof (UnnecessaryAuditError))]
    [XmlInclude(typeof (ReportError))]
    [XmlInclude(typeof (HealthLogEvent))]
    [XmlInclude(typeof (TooMuchUnnecessaryAuditError))]
    [XmlInclude(typeof (TooMuchAuditError))]
    [XmlInclude(typeof (DatabaseError))]
    [KnownType(typeof (AuditError))]
    [KnownType(typeof (UnnecessaryAuditError))]
    [KnownType(typeof (ReportError))]
    [KnownType(typeof (HealthLogEvent))]
    [KnownType(typeof (TooMuchUnnecessaryAuditError))]
    [KnownType(typeof (TooMuchAuditError))]
    [KnownType(typeof (DatabaseError))]
    [Serializable]
    public class Error
    {
        /// <summary>
        /// Defaults to the first declared SeverityLevel member until a constructor or setter
        /// assigns it.
        /// </summary>
        private SeverityLevel severity;
        private string serverName = string.Empty;
        /// <summary>
        /// Stamped with the UTC creation time; ToString converts it to local time only for display.
        /// </summary>
        private DateTime time = DateTime.UtcNow;
        private string text = string.Empty;

        /// <summary>
        /// Constructor used for deserialization
        /// </summary>
        protected Error() { }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="severity"> Severity of an error</param>
        /// <param name="serverName">The name of the server where the error occured</param>
        public Error (SeverityLevel severity, string serverName)
            : this ()
        {
            this.serverName = serverName;
            this.severity = severity;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="severity"> Severity of an error</param>
        /// <param name="serverName"> The name of the server where the error occured</param>
        /// <param name="text">Text of the error</param>
        public Error (SeverityLevel severity, string serverName, string text)
            : this (severity, serverName)
        {
            // Repeats the assignment already made by the chained constructor; only the text is new
            // here.
            this.serverName = serverName;
            this.text = text;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="severity"> Severity of an error</param>
        /// <param name="serverName"> The name of the server where the error occured</param>
        /// <param name="text"> Text of the error</param>
        /// <param name="time">Time of the error</param>
        public Error (SeverityLevel severity, string serverName, string text, DateTime time)
            : this (severity, serverName, text)
        {
            // Overrides the creation-time stamp, so the caller should pass a UTC value for
            // ToString to show the right local time.
            this.time = time;
        }

        /// <summary>
        /// The name of the server where the error occured
        /// </summary>
        public string ServerName
        {
            get { return this.serverName; }
            set { this.serverName = value; }
        }

        /// <summary>
        /// Time of the error
        /// </summary>
        public DateTime Time
        {
            get { return this.time; }
            set { this.time = value; }
        }

        /// <summary>
        /// Text of the error
        /// </summary>
        public virtual String Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Severity of an error
        /// </summary>
        public SeverityLevel Severity
        {
            get { return this.severity; }
            set { this.severity = value; }
        }

		/// <summary>
        ///  Returns a string representation of the current error in localtime
        /// </summary>
        public override string ToString()
        {
            // Output looks like "[time] [server] text", with the time shown in the local zone.
            return Funcs.Formatter("[{0}] [{1}] {2}", this.Time.ToLocalTime(), this.ServerName, this.Text);
        }

		/// <summary>
		/// Same as ToString but without the server name, for output that is already grouped by
		/// server.
		/// </summary>
		public string ToStringWOLocation()
		{
			return Funcs.Formatter("[{0}] {1}", this.Time.ToLocalTime(), this.Text);
		}

        /// <summary>
        /// Returns all errors of a certain type.
        /// </summary>
        public static ICollection<T> GetErrorsOfType<T>(ICollection<Error> list)
            where T : Error
        {
            List<T> result = new List<T>();
            foreach (Error current in list)
            {
                // Exact type match: subclasses of T are not returned, so asking for Error yields
                // only plain Error instances.
                if (current.GetType() == typeof(T))
                    result.Add(Funcs.DeepCopy<T>((T)current));
            }
            return result;
        }

        /// <summary>
        /// Returns all errors of a certain type.
        /// </summary>
        internal static ICollection<Error> GetErrorsOfType(IEnumerable<Error> list, System.Type type)
        {
            List<Error> result = new List<Error>();
            foreach (Error current in list)
            {
                if (current.GetType() == type)
                    result.Add(Funcs.DeepCopy<Error>(current));
            }
            return result;
        }

        /// <summary>
        /// Returns all errors which are not of certain type.
        /// </summary>
        public static ICollection<Error> GetErrorsNotOfType<T>(ICollection<Error> list)
            where T : Error
        {
            List<Error> result = new List<Error>();
            foreach (Error current in list)
            {
                // Exact type comparison, so subclasses of T are kept in the result.
                if (current.GetType() != typeof(T))
                    result.Add(Funcs.DeepCopy<Error>(current));
            }

            return result;
        }

        /// <summary>
        /// Returns all errors with a certain severity level.
        /// </summary>
        public static ICollection<Error> GetErrorsWithSeverity(ICollection<Error> list, SeverityLevel severity)
        {
            // Only this filter checks for a null list; the others fail on their first enumeration
            // instead.
            if (list == null)
                throw new ArgumentNullException("list");

            List<Error> result = new List<Error>();
            foreach (Error current in list)
            {
                if (current.Severity == severity)
                    result.Add(Funcs.DeepCopy<Error>(current));
            }
            return result;
        }
    }

    /// <summary>
    /// Orders by server name ignoring case, then by severity from higher to lower, then by time
    /// from oldest to newest.
    /// </summary>
    class ErrorComparer : System.Collections.Generic.IComparer<Error>
    {
        public int Compare(Error x, Error y)
        {
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");

            int result = System.StringComparer.OrdinalIgnoreCase.Compare(x.ServerName, y.ServerName);
            if (result == 0)
                result = x.Severity.CompareTo(y.Severity) * -1;
            if (result == 0)
                result = x.Time.CompareTo(y.Time);

            return result;
        }
    }

    /// <summary>
    /// Treats two errors as duplicates when server name and text match ignoring case; time and
    /// severity are ignored.
    /// </summary>
    class ErrorTextComparer : IEqualityComparer<Error>
    {
        public bool Equals(Error x, Error y)
        {
            // A null is never equal, not even to another null.
            if ((x == null) || (y == null))
                return false;

            if (System.StringComparer.OrdinalIgnoreCase.Equals(x.ServerName, y.ServerName))
            {
                return System.StringComparer.OrdinalIgnoreCase.Equals(x.Text, y.Text);
            }

            return false;
        }

        public int GetHashCode(Error obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Null names and texts hash like empty strings, so the hash stays consistent with
            // Equals for such values.
            string text1 = obj.ServerName != null ? obj.ServerName : string.Empty;
            string text2 = obj.Text != null ? obj.Text : string.Empty;

            // XOR of both case-insensitive hashes; an error and its copy with server name and text
            // swapped hash alike, which Equals still tells apart.
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(text1) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(text2));
        }
    }
}
