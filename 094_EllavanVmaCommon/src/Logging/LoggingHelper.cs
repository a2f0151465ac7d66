/*
 * Turns a provider's per-level event summary into an overall outcome, either traced as a title or
 * returned as a CollectResult.
 */
using System.Diagnostics;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Vma.Common.Logging
{
    public static class LoggingHelper
    {
        public static void TraceCollectionResult(IHealthDataProvider collectorProvider)
        {
            // Only key presence matters. Any Error event wins over warnings, and any Warn event
            // without errors gives the warning title. Anything else counts as success.
            if (collectorProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error))
            {
                Trace.TraceInformation(Properties.Resources.GetLogsTitleError);
            }
            else
                if (!collectorProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error)
                    && collectorProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warn))
                {
                    Trace.TraceInformation(Properties.Resources.GetLogsTitleWarning);
                }
                else
                {
                    Trace.TraceInformation(Properties.Resources.GetLogsTitleSuccess);
                }
        }

        /// <summary>
        /// Same precedence as TraceCollectionResult. For example, a summary of {Warn: 3, Info: 10}
        /// returns Warning, and adding one Error key returns Error.
        /// </summary>
        public static CollectResult GetCollectResult(IHealthDataProvider collectorProvider)
        {
            if (collectorProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error))
            {
                return CollectResult.Error;
            }
            if (!collectorProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Error)
                && collectorProvider.GetLogEventsSummary().ContainsKey(LogEventLevel.Warn))
            {
                return CollectResult.Warning;
            }
            return CollectResult.Success;
        }
    }
}
