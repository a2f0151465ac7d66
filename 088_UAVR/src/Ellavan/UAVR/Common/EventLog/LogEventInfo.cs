/*
 * An event record made of a numeric id, level, category and an ordered list of string parameters.
 * The list is copied from the constructor arguments.
 */
namespace Ellavan.UAVR.Common.EventLog
{
    using System.Collections.Generic;

    public class LogEventInfo
    {
        public LogEventInfo(params string[] parameters)
        {
            Parameters = new List<string>(parameters);
        }

        public int Id { get; set; }
        public LogEventLevel Level { get; set; }
        public Category Category { get; set; }
        public IList<string> Parameters { get; private set; }
    }
}
