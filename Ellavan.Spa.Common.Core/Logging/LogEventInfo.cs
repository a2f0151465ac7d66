using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// One health-log entry: the event id, its category number, severity and insertion strings.
    /// </summary>
    public class LogEventInfo
    {
        public LogEventInfo(params string[] parameters)
        {
            Parameters = new List<string>(parameters ?? new string[0]);
        }

        public int Id { get; set; }

        public LogEventLevel Level { get; set; }

        public int Category { get; set; }

        public IList<string> Parameters { get; private set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}: {3}", Id, Level, Category, string.Join("; ", Parameters));
        }
    }
}
