/*
 * Event log check results become user-facing messages here. LogInfo carries a log's type, name and
 * size between components. LogSettingsReader receives callbacks when a log's retention, size or
 * enabled state does not match what is needed, or when reading one of them fails. Mismatches
 * become entries in the caller's warning list. Read failures become Warning-severity entries in
 * the caller's error list, each paired with a trace line.
 */
using FSCRLib.ServerSessions;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FSCRLib.AuditConfigurator
{
    /// <summary>
    /// Marked serializable so instances can be serialized and copied as a whole.
    /// </summary>
    [Serializable]
    public class LogInfo
    {
        LogType logType;
        string logName;
        UInt64 size;

        public LogType LogType
        {
            get { return this.logType; }
            set { this.logType = value; }
        }

        public string LogName
        {
            get { return this.logName; }
            set { this.logName = value; }
        }

        public UInt64 Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
    }

    /// <summary>
    /// The warning and error lists are shared with the caller, and this class only appends to them.
    /// </summary>
    class LogSettingsReader : IEventlogSettingsHandler
    {
        IList<string> warnings;
        IList<Error> errList;
        string serverName;

        public LogSettingsReader(string serverName, IList<string> warnings, IList<Error> errList)
        {
            this.warnings = warnings;
            this.serverName = serverName;
            this.errList = errList;
        }

        /// <summary>
        /// A null actualState throws before anything is traced or recorded.
        /// </summary>
        public void OnInvalidRetention(LogInfo actualState, uint retentipn, bool retain)
        {
            if (actualState == null)
            {
                throw new ArgumentNullException("actualState");
            }

            string retentionStr = retentipn.ToString(CultureInfo.InvariantCulture);

            // uint.MaxValue is shown with the MaxRetention text. Zero keeps its plain invariant
            // "0".
            if (retentipn == 0xffffffff)
            {
                retentionStr = Properties.Resources.MaxRetention;
            }
            else if (retentipn > 0)
            {
                // Retention arrives in seconds and is divided by 86400 as a float to give days, so
                // 604800 becomes 7. This text only goes to the trace; the warning itself names
                // just the log.
                retentionStr = Funcs.CultureFormatter(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.RetentionInDays,
                                (float)retentipn / (60 * 60 * 24));
            }

            Tracer.TraceFormatInfo("{0} Retention: {1}", actualState.LogName, retentionStr);
            this.warnings.Add(
                                Funcs.CultureFormatter(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.EventLogRetentionPolicy,
                                    actualState.LogName));
        }

        public void OnInvalidSize(LogInfo actualState, UInt64 size)
        {
            if (actualState == null)
            {
                throw new ArgumentNullException("actualState");
            }

            // Integer division by 1024 for the trace, so 1048576 prints as 1024 kb. The warning
            // again carries only the log name.
            Tracer.TraceFormatInfo("{0} Size: {1} kb", actualState.LogName, size / 1024);
            this.warnings.Add(
                                Funcs.CultureFormatter(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.EventLogSizePolicy,
                                    actualState.LogName));
        }

        public void OnInvalidState(LogInfo actualState)
        {
            if (actualState == null)
            {
                throw new ArgumentNullException("actualState");
            }

            this.warnings.Add(
                                Funcs.CultureFormatter(
                                    CultureInfo.CurrentCulture,
                                    Properties.Resources.EventLogNotEnabled,
                                    actualState.LogName));
        }

        public void OnCheckSizeError(LogInfo actualState, Exception ex)
        {
            // The exception is checked before actualState, so when both are null the
            // ArgumentNullException names "ex".
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (actualState == null)
            {
                throw new ArgumentNullException("actualState");
            }

            string errorFormatter = Properties.Resources.EventLogSizePolicyCheckFailed;

            // Check failures are Warning severity here, whereas the local policy handlers record
            // them as Error.
            this.errList.Add(new Error(SeverityLevel.Warning, this.serverName, Funcs.Formatter(errorFormatter, actualState.LogName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, actualState.LogName, ex);
        }

        public void OnCheckRetentionError(LogInfo actualState, Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (actualState == null)
            {
                throw new ArgumentNullException("actualState");
            }

            string errorFormatter = Properties.Resources.EventLogRetentionPolicyCheckFailed;

            this.errList.Add(new Error(SeverityLevel.Warning, this.serverName, Funcs.Formatter(errorFormatter, actualState.LogName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, actualState.LogName, ex);
        }

        public void OnCheckStateError(LogInfo actualState, Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (actualState == null)
            {
                throw new ArgumentNullException("actualState");
            }

            string errorFormatter = Properties.Resources.EventLogStateCheckFailed;

            this.errList.Add(new Error(SeverityLevel.Warning, this.serverName, Funcs.Formatter(errorFormatter, actualState.LogName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, actualState.LogName, ex);
        }
    }
}
