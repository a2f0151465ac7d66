using System;
using log4net;

namespace UAVR.Common
{
    /// <summary>
    /// ILogger over the log4net logger of the given name.
    /// </summary>
    public class CommonLogger : ILogger
    {
        private readonly ILog _log;

        public CommonLogger(string name)
        {
            _log = LogManager.GetLogger(name);
        }

        public void Debug(string format, params object[] args)
        {
            _log.DebugFormat(format, args);
        }

        public void Info(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        public void Warning(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        public void Error(string message, Exception exception)
        {
            _log.Error(message, exception);
        }
    }
}
