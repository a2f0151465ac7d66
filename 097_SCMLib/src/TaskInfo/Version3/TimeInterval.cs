using System;

namespace SCMLib.TaskInfo.Version3
{
    /// <summary>
    /// A stretch of time from Start to End (stored with a session's stages).
    /// </summary>
    [Serializable]
    public class TimeInterval
    {
        public TimeInterval()
        {
        }

        public TimeInterval(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
