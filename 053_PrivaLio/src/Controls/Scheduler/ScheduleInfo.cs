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

        /// <summary>
        /// Whether a run fell due between the last run and now.
        /// </summary>
        public bool RunLosted()
        {
            return this.ScheduleDateInfo.RunLosted(this.LastRun, DateInfoConverter.UniteDateTime(this.StartDate, this.StartTime), DateTime.Now);
        }

        public DateTime NextRun()
        {
            return this.ScheduleDateInfo.NextRun(this.LastRun, DateInfoConverter.UniteDateTime(this.StartDate, this.StartTime), DateTime.Now);
        }
    }
}
