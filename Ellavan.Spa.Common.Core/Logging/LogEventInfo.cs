using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// One health-log entry: the event id, its category number, severity and insertion strings.
    /// </summary>
    [DataContract]
    public class LogEventInfo
    {
        public LogEventInfo(params string[] parameters)
        {
            Parameters = new List<string>(parameters ?? new string[0]);
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public LogEventLevel Level { get; set; }

        [DataMember]
        public int Category { get; set; }

        [DataMember]
        public IList<string> Parameters { get; private set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}: {3}", Id, Level, Category, string.Join("; ", Parameters));
        }
    }
}
