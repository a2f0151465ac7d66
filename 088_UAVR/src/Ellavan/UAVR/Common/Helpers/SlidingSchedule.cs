/*
 * Computes start times for a job that repeats at a fixed interval, beginning at a set time of day.
 * ComputeFirstStartTime finds the next occurrence of that time of day after a given moment, and
 * ComputeNextStartTime rounds a later moment up to the next interval slot counted from a first
 * start.
 */
namespace Ellavan.UAVR.Common.Helpers
{
    using System;

    public class SlidingSchedule
    {
        private TimeSpan firstStartTimeOfDay;
        private TimeSpan interval;

        public SlidingSchedule(TimeSpan firstStartTimeOfDay, TimeSpan interval)
        {
            // The bound is inclusive, so exactly one day is accepted.
            if (firstStartTimeOfDay > TimeSpan.FromDays(1)) 
            {
                throw new System.ArgumentOutOfRangeException("firstStartTimeOfDay", (object)firstStartTimeOfDay, (string)null);
            }

            this.firstStartTimeOfDay = firstStartTimeOfDay;
            if (interval > System.TimeSpan.FromDays(1)) 
            {
                throw new System.ArgumentOutOfRangeException("interval", (object)interval, (string)null);
            }

            this.interval = interval;
        }

        public System.TimeSpan FirstStartTimeOfDay
        {
            get
            {
                return this.firstStartTimeOfDay;
            }
        }

        public System.TimeSpan Interval
        {
            get
            {
                return this.interval;
            }
        }

        public System.DateTime ComputeFirstStartTime(DateTime now)
        {
            DateTime a = now.Date.Add(this.firstStartTimeOfDay);
            // Because the test is >=, a moment exactly at the start time gives tomorrow's start:
            // with 02:00, now 02:00 on day D gives D+1 02:00, while now 01:59 gives D 02:00.
            if (now.TimeOfDay >= this.firstStartTimeOfDay)
            {
                a = a.AddDays(1);
            }

            return a;
        }

        public System.DateTime ComputeNextStartTime(DateTime firstStartTime, DateTime now)
        {
            if (now <= firstStartTime)
            {
                return firstStartTime;
            }

            TimeSpan elapsed = now - firstStartTime;
            // Integer division counts the whole intervals already passed, and +1 moves to the
            // following slot. With first 02:00 and interval 30 minutes, now 03:10 gives 70/30=2,
            // then 3 slots, so 03:30. Now exactly 03:00 gives 60/30=2, then 3, also 03:30.
            return firstStartTime.AddTicks((elapsed.Ticks / this.interval.Ticks + 1L) * this.interval.Ticks);
        }
    }
}
