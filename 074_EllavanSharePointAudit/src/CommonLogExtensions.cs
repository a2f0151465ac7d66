/*
 * Adds a Log extension to Common.Logging's ILog that picks the matching level method, Trace
 * through Fatal, from a LogLevel value, so callers can choose the level at run time.
 */
using System;

using ILog = Common.Logging.ILog;
using LogLevel = Common.Logging.LogLevel;

namespace Ellavan.SharePoint.Audit
{
    internal static class CommonLogExtensions
    {
        /// <summary>Log a message and exception at the defined level.</summary>
        public static void Log(this ILog logger, LogLevel level, string msg, Exception ex)
        {
            // A null logger is rejected before the switch, so the call fails even when the level
            // would write nothing.
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            switch (level)
            {
                // The All and Off cases, and any value not listed here, write nothing.
                case LogLevel.All:
                    break;
                case LogLevel.Trace:
                    logger.Trace(msg, ex);
                    break;
                case LogLevel.Debug:
                    logger.Debug(msg, ex);
                    break;
                case LogLevel.Info:
                    logger.Info(msg, ex);
                    break;
                case LogLevel.Warn:
                    logger.Warn(msg, ex);
                    break;
                case LogLevel.Error:
                    logger.Error(msg, ex);
                    break;
                case LogLevel.Fatal:
                    logger.Fatal(msg, ex);
                    break;
                case LogLevel.Off:
                    break;
            }
        }
    }
}
