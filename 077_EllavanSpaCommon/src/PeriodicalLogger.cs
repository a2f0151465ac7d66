using System;
using Common.Logging;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Writes a given message to the log at most once per period; repeats within the period are
    /// dropped.
    /// </summary>
    public class PeriodicalLogger
    {
        private readonly ILog log;
        private readonly TimeSpan period;
        private readonly object sync = new object();
        private readonly System.Collections.Generic.Dictionary<string, DateTime> lastWritten = new System.Collections.Generic.Dictionary<string, DateTime>();

        public PeriodicalLogger(ILog log, TimeSpan period)
        {
            if (log == null) throw new ArgumentNullException("log");
            this.log = log;
            this.period = period;
        }

        public void WriteWarning(string message)
        {
            if (IsDue(message))
            {
                log.Warn(message);
            }
        }

        private bool IsDue(string message)
        {
            lock (sync)
            {
                DateTime last;
                DateTime now = DateTime.UtcNow;
                if (lastWritten.TryGetValue(message ?? string.Empty, out last) && now - last < period)
                {
                    return false;
                }
                lastWritten[message ?? string.Empty] = now;
                return true;
            }
        }
    }
}
