using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Reports
{
    public sealed partial class RepositoryReportBuilder
    {
        /// <summary>
        /// Writes the entries gathered while a snapshot was made or compared to the health log.
        /// </summary>
        private void LogEvents(IEnumerable<LogEventInfo> events)
        {
            foreach (var x in events)
            {
                LogUtils.LogEvent(logWriter, x);
            }
        }
    }
}
