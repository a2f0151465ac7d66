// Stands in for Common.Logging's NLog adapter (package Common.Logging.NLog, which the package registry
// here does not serve): each Common.Logging logger hands its messages to the NLog logger of the same name.
using System;
using System.Collections.Specialized;
using Common.Logging;
using Common.Logging.Factory;

namespace Common.Logging.NLog
{
    public class NLogLoggerFactoryAdapter : AbstractCachingLoggerFactoryAdapter
    {
        public NLogLoggerFactoryAdapter(NameValueCollection properties)
        {
        }

        public NLogLoggerFactoryAdapter(Common.Logging.Configuration.NameValueCollection properties)
        {
        }

        protected override ILog CreateLogger(string name)
        {
            return new NLogLogger(global::NLog.LogManager.GetLogger(name));
        }
    }

    public class NLogLogger : AbstractLogger
    {
        private readonly global::NLog.Logger logger;

        public NLogLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        private static global::NLog.LogLevel Map(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.All:
                case LogLevel.Trace: return global::NLog.LogLevel.Trace;
                case LogLevel.Debug: return global::NLog.LogLevel.Debug;
                case LogLevel.Info: return global::NLog.LogLevel.Info;
                case LogLevel.Warn: return global::NLog.LogLevel.Warn;
                case LogLevel.Error: return global::NLog.LogLevel.Error;
                case LogLevel.Fatal: return global::NLog.LogLevel.Fatal;
                default: return global::NLog.LogLevel.Off;
            }
        }

        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            // The message object is NLog's parameter, formatted when a target renders it: a message that
            // fails to format is NLog's to report, not the caller's.
            var info = new global::NLog.LogEventInfo(Map(level), logger.Name, System.Globalization.CultureInfo.InvariantCulture, "{0}", new[] { message }, exception);
            logger.Log(typeof(NLogLogger), info);
        }

        public override bool IsTraceEnabled { get { return logger.IsTraceEnabled; } }
        public override bool IsDebugEnabled { get { return logger.IsDebugEnabled; } }
        public override bool IsInfoEnabled { get { return logger.IsInfoEnabled; } }
        public override bool IsWarnEnabled { get { return logger.IsWarnEnabled; } }
        public override bool IsErrorEnabled { get { return logger.IsErrorEnabled; } }
        public override bool IsFatalEnabled { get { return logger.IsFatalEnabled; } }
    }
}
