using System.Collections.Generic;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// A log writer that keeps the entries in memory (or in the collection it is given).
    /// </summary>
    public sealed class LogEventsCollection : IDataSetWriter<LogEventInfo>
    {
        private readonly ICollection<LogEventInfo> items;

        public LogEventsCollection()
            : this(new List<LogEventInfo>())
        {
        }

        public LogEventsCollection(ICollection<LogEventInfo> items)
        {
            this.items = items ?? new List<LogEventInfo>();
        }

        public ICollection<LogEventInfo> Items
        {
            get { return items; }
        }

        public void AppendRecord(LogEventInfo record)
        {
            items.Add(record);
        }

        public void Flush()
        {
        }

        public void Dispose()
        {
        }
    }
}
