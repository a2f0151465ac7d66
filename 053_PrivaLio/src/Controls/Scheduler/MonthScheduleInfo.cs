/*
 * Computes run times for a schedule that fires on one day of the month, in the months flagged true
 * in a month-to-flag map, at the clock time of a start time. NextRun and RunLosted both walk month
 * by month from the last run's month, skipping months that are off or too short for the day.
 * NextRun returns the first such date not before the current time, and RunLosted reports whether
 * one fell strictly between the last run and now. ValidateMonths and ToString read the same map
 * and ignore the Default key.
 */
namespace PrivaLio.Controls.Scheduler
{
    using PrivaLio.Collection;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PrivaLio.Controls.Scheduler.Resources;

    public class MonthScheduleInfo : ScheduleDateBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dayOfMonth;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SerializableDictionary<Month, bool> months = new SerializableDictionary<Month, bool>();

        public int DayOfMonth
        {
            get
            {
                return this.dayOfMonth;
            }
            set
            {
                this.dayOfMonth = value;
            }
        }

        public SerializableDictionary<Month, bool> Months
        {
            get
            {
                return this.months;
            }
            // Merges rather than replaces: entries in the assigned map overwrite or add to the
            // current ones, and keys absent from it keep their old flags.
            set
            {
                foreach (KeyValuePair<Month, bool> pair in value)
                {
                    if (this.months.ContainsKey(pair.Key))
                    {
                        this.months[pair.Key] = pair.Value;
                    }
                    else
                    {
                        this.months.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        public override DateTime NextRun(DateTime lastRunTime, DateTime startTime, DateTime currentTime)
        {
            int i = lastRunTime.Year;
            int monthNum = lastRunTime.Month;
            DateTime dtBasic1 = lastRunTime;
            // Only the upper bound is checked here; DayOfMonth itself accepts any value.
            if (dayOfMonth > 31)
            {
                throw new ArgumentOutOfRangeException(string.Format(TextResources.ErrIncorrectDateNum, this.dayOfMonth.ToString()));
            }
            // The map must hold an entry for every month reached, or the indexer throws. Example:
            // last run 2023-11-20, day 15, only January on, now 2023-11-21: November and December
            // are skipped, then 2024-01-15 is built and returned.
            while ((!months[(Month)Enum.Parse(typeof(Month), monthNum.ToString())]) 
                || (DateInfoConverter.DaysInMonth(i, monthNum) < dayOfMonth)
                || ((dtBasic1 = new DateTime(i, monthNum, dayOfMonth, startTime.Hour, startTime.Minute, startTime.Second)) < currentTime))
            {
                // The year grows only after December, and the month then wraps from 12 to 1 (13/13
                // + 13%13 = 1); other months just add one.
                i += (monthNum / 12);
                monthNum = ((monthNum + 1) / 13) + ((monthNum + 1) % 13);
            }

            // The loop can only exit after the third test has run, so this is always the date
            // built there, never lastRunTime.
            return dtBasic1;
        }


        public override bool RunLosted(DateTime lastRunTime, DateTime startTime, DateTime currentTime)
        {
            bool bRun = false;

            int i = lastRunTime.Year;
            int monthNum = lastRunTime.Month;

            if (dayOfMonth > 31)
            {
                throw new ArgumentOutOfRangeException(string.Format(TextResources.ErrIncorrectDateNum, this.dayOfMonth.ToString()));
            }

            DateTime dtBasic = DateTime.Now;

            while ((!months[(Month)Enum.Parse(typeof(Month), monthNum.ToString())])
                || (DateInfoConverter.DaysInMonth(i, monthNum) < dayOfMonth) 
                || ((dtBasic = new DateTime(i, monthNum, dayOfMonth, startTime.Hour, startTime.Minute, startTime.Second)) < currentTime))
            {
                // This repeats the loop test, so it holds for an enabled month that fits the day
                // but whose date is still before the current time.
                if (months[(Month)Enum.Parse(typeof(Month), monthNum.ToString())] 
                    && (DateInfoConverter.DaysInMonth(i, monthNum) >= dayOfMonth)
                    && (dtBasic < currentTime))
                {
                    dtBasic = new DateTime(i, monthNum, dayOfMonth, startTime.Hour, startTime.Minute, startTime.Second);
                    // Example: last run 2024-01-15 09:00, day 15, every month on, now 2024-03-01.
                    // January's date equals the last run and is passed over; 2024-02-15 09:00 lies
                    // between the two, so a run was missed.
                    if ((dtBasic < currentTime) && (dtBasic > lastRunTime))
                    {
                        bRun = true;
                        break;
                    }
                }

                //move to next
                i += (monthNum / 12);
                monthNum = ((monthNum + 1) / 13) + ((monthNum + 1) % 13);
            }


            return (bRun );
        }


        public override string ToString()
        {
            List<string> monthValuseList = new List<string>();
            foreach (KeyValuePair<Month, bool> valuePair in months)
            {
                if (valuePair.Key != Month.Default)
                {
                    if (valuePair.Value)
                    {
                        // Shows each enabled month by the first three characters of its enum name.
                        monthValuseList.Add(valuePair.Key.ToString().Substring(0,3));
                    }
                }
            }
            return string.Format(TextResources.MonthlyStringTemplate, dayOfMonth, string.Join(TextResources.MonthsDelimiter,monthValuseList.ToArray()));
        }

        public override bool IsValidSchedule
        {
            get
            {
                return ValidateMonths(dayOfMonth, this.Months);
            }
        }

        public static bool ValidateMonths(int day, SerializableDictionary<Month, bool> months)
        {
            // Stays false for an empty map or one with no enabled month.
            bool isValid = false;
            foreach (KeyValuePair<Month, bool> valuePair in months)
            {
                if (valuePair.Key != Month.Default)
                {
                    if (valuePair.Value)
                    {
                        // Uses the current year, so whether February can hold day 29 depends on
                        // when this runs.
                        int daysCount = DateInfoConverter.DaysInMonth( DateTime.Now.Year, (int)(valuePair.Key) );
                        isValid |= (daysCount >= day);
                    }
                }
            }

            return (isValid);
        }

    }
}
