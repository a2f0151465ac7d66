namespace PrivaLio.Controls.Scheduler
{
    using System;

    /// <summary>
    /// Runs every Day days at the start time, counted from the start date.
    /// </summary>
    public class DayScheduleInfo : ScheduleDateBase
    {
        public int Day { get; set; }

        /// <summary>
        /// A schedule that never runs has no next run: DateTime.MaxValue.
        /// </summary>
        public override DateTime NextRun(DateTime lastRunTime, DateTime startTime, DateTime currentTime)
        {
            if (!this.IsValidSchedule)
            {
                return DateTime.MaxValue;
            }

            DateTime run = startTime;
            while (run < currentTime)
            {
                run = run.AddDays(this.Day);
            }

            return run;
        }

        /// <summary>
        /// A run is missed when one falls strictly after lastRunTime and strictly before currentTime.
        /// </summary>
        public override bool RunLosted(DateTime lastRunTime, DateTime startTime, DateTime currentTime)
        {
            if (!this.IsValidSchedule)
            {
                return false;
            }

            for (DateTime run = startTime; run < currentTime; run = run.AddDays(this.Day))
            {
                if (run > lastRunTime)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool IsValidSchedule
        {
            get { return this.Day > 0; }
        }
    }
}
