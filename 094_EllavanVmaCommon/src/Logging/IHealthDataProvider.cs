using System.Collections.Generic;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Vma.Common.Logging
{
    /// <summary>
    /// Takes the health records of a collection run and counts them per level. Written from its
    /// callers (EventLogWriter implements it; LoggingHelper and VI3EventsCollector call it).
    /// </summary>
    public interface IHealthDataProvider
    {
        void AppendRecord(LogEventInfo record);

        IDictionary<LogEventLevel, uint> GetLogEventsSummary();
    }
}
