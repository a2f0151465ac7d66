/*
 * Forwards NLog events to the SharePoint trace log through LoggingService. Write renders the
 * layout and maps the NLog level to a TraceSeverity. It writes only when the category named by
 * CategoryName is set to that severity or a more verbose one. Failures go to the debugger output
 * and to NLog's internal log, and are then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.SharePoint.Administration;

using NLog;
using NLog.Common;
using NLog.Targets;

namespace Ellavan.SharePoint.Diagnostics.NLog
{
    [Target("SharePointLog")]
    public class SharePointLogTarget : TargetWithLayout
    {
        public const string TargetName = "SharePointLog";

        /// <summary>
        /// A lookup table for each instance, and GetSeverity falls back to Unexpected for any level
        /// missing from it.
        /// </summary>
        private readonly IDictionary<LogLevel, TraceSeverity> logLevelMap = GetLogLevelMap();

        public SharePointLogTarget()
        {
            this.CategoryName = string.Empty;
        }

        /// <summary>
        /// Must match the Name of a category registered by LoggingService for the lookups in Write
        /// to find it.
        /// </summary>
        public string CategoryName { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            if (logEvent == null)
                throw new ArgumentNullException("logEvent");

            var message = this.Layout.Render(logEvent);

            try
            {
                var service = LoggingService.GetLocal();
                if (service != null)
                {
                    var severity = this.GetSeverity(logEvent.Level);
                    
                    NativeMethods.OutputDebugString("Write to SharePoint Trace. Current severity is " + severity.ToString());

                    
                    // TraceSeverity values grow with verbosity, so a message passes when the
                    // category's level is at least the mapped one: a category at Medium (50)
                    // accepts Info mapped to Medium (50) but skips Debug mapped to Verbose (100).
                    if (service.Areas[service.AreaName].Categories[this.CategoryName].TraceSeverity.CompareTo(severity) >= 0)
                        service.WriteTrace(this.CategoryName, severity, message);
                    else
                        NativeMethods.OutputDebugString(string.Format(CultureInfo.InvariantCulture, "Skip write message to SharePoint Trace. Message: {0}", message));
                }
                else
                {
                    NativeMethods.OutputDebugString("Write to SharePoint Trace failed. Cannot create logging service.");
                }
            }
            catch (Exception ex)
            {
                NativeMethods.OutputDebugString(string.Format(CultureInfo.InvariantCulture, "Error writing to SharePoint: {0}", ex.ToString()));
                InternalLogger.Error("Error when writing to SharePoint: {0}", ex);
                // Rethrowing passes the failure on to the caller after it has been recorded in
                // both places.
                throw;
            }
        }

        private TraceSeverity GetSeverity(LogLevel logLevel)
        {
            TraceSeverity severity;

            if (!this.logLevelMap.TryGetValue(logLevel, out severity))
                return TraceSeverity.Unexpected;

            return severity;
        }

        private static IDictionary<LogLevel, TraceSeverity> GetLogLevelMap()
        {
            return new Dictionary<LogLevel, TraceSeverity>
            {
                { LogLevel.Off, TraceSeverity.None },
                { LogLevel.Fatal, TraceSeverity.Unexpected },
                { LogLevel.Error, TraceSeverity.High },
                { LogLevel.Warn, TraceSeverity.High },
                { LogLevel.Info, TraceSeverity.Medium },
                { LogLevel.Debug, TraceSeverity.Verbose },
                { LogLevel.Trace, TraceSeverity.Verbose },
            };
        }
    }
}
