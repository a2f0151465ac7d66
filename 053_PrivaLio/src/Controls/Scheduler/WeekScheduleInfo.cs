namespace PrivaLio.Controls.Scheduler
{
    using PrivaLio.Collection;
    using System;
    using System.Linq;

    /// <summary>
    /// Runs at the start time on each picked day of the week.
    /// </summary>
    public class WeekScheduleInfo : ScheduleDateBase
    {
        public SerializableDictionary<DayOfWeek, bool> Days { get; } = new SerializableDictionary<DayOfWeek, bool>();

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
            while (run < currentTime || !this.IsPicked(run))
            {
                run = run.AddDays(1);
            }

            return run;
        }

        /// <summary>
        /// A run is missed when a picked day's run falls strictly after lastRunTime and strictly
        /// before currentTime.
        /// </summary>
        public override bool RunLosted(DateTime lastRunTime, DateTime startTime, DateTime currentTime)
        {
            if (!this.IsValidSchedule)
            {
                return false;
            }

            for (DateTime run = startTime; run < currentTime; run = run.AddDays(1))
            {
                if (run > lastRunTime && this.IsPicked(run))
                {
                    return true;
                }
            }

            return false;
        }

        public override bool IsValidSchedule
        {
            get { return this.Days.Values.Any(picked => picked); }
        }

        private bool IsPicked(DateTime run)
        {
            return this.Days.TryGetValue(run.DayOfWeek, out bool picked) && picked;
        }
    }
}
