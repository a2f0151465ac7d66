using System;

namespace UAVR.Common
{
    /// <summary>
    /// One recorded user action of a session: when, in which application, and its text.
    /// </summary>
    public class LogRecord
    {
        public DateTime time;
        public string app;
        public string text;
    }
}
