namespace PrivaLio.Controls.Scheduler
{
    using System;

    /// <summary>
    /// A report schedule as the configurator reads it: start date and time, the last run, and the
    /// dates it runs on.
    /// </summary>
    public class ScheduleInfo
    {
        public DateTime StartDate { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime LastRun { get; set; }

        public ScheduleDateBase ScheduleDateInfo { get; set; }
    }
}
