/*
 * Builds the fallback TracingSettings from the TracingSettingsDefaultValues constants: a log size
 * of 300, 10 files, Info level and a 5000 ms reopen time.
 */
namespace EllaVan.CommonHelper.Tracing
{
    using System.Diagnostics;

    /// <summary>
    /// Tracing settings factory.
    /// </summary>
    public class TracingSettingsFactory
    {
        /// <summary>
        /// Creates default tracing settings.
        /// Used for DS tracing.
        /// </summary>
        /// <returns>Default value</returns>
        public static TracingSettings CreateDefaultTracingSettings()
        {
            // Traces before building, so each fall back to the defaults shows in the trace output.
            Trace.TraceInformation(@"[TracingSettingsFactory: CreateDefaultTracingSettings] creating default settings");
            return new TracingSettings
                       {
                           LogSize = TracingSettingsDefaultValues.LogSize,
                           FilesCount = TracingSettingsDefaultValues.FilesCount,
                           Level = TracingSettingsDefaultValues.Level,
                           ReopenTimeMsec = TracingSettingsDefaultValues.ReopenTimeMsec,
                       };
        }
    }
}
