using System;

namespace PrivaLio.Controls.Scheduler
{
    /// <summary>
    /// The dates a schedule runs on: the next run after a given time, and whether a run was missed.
    /// </summary>
    public abstract class ScheduleDateBase
    {
        public abstract DateTime NextRun(DateTime lastRunTime, DateTime startTime, DateTime currentTime);

        public abstract bool RunLosted(DateTime lastRunTime, DateTime startTime, DateTime currentTime);

        public abstract bool IsValidSchedule { get; }
    }

    /// <summary>
    /// Date helpers of the schedules.
    /// </summary>
    public static class DateInfoConverter
    {
        public static int DaysInMonth(int year, int month)
        {
            return DateTime.DaysInMonth(year, month);
        }

        /// <summary>
        /// The day of date at the time of day of time.
        /// </summary>
        public static DateTime UniteDateTime(DateTime date, DateTime time)
        {
            return date.Date + time.TimeOfDay;
        }
    }
}
