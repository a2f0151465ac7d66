using System;

namespace Ellavan.UAVR.Common.Helpers
{
    public class FixedSchedule
    {
        private TimeSpan _firstTimeOfDay;
        private TimeSpan _interval;

        public FixedSchedule(TimeSpan firstStartTimeOfDay, TimeSpan interval)
        {
            // Both values must be under one day; negative or zero values are not rejected here.
            if (firstStartTimeOfDay >= TimeSpan.FromDays(1.0))
                throw new ArgumentOutOfRangeException("firstStartTimeOfDay", firstStartTimeOfDay, null);
            this._firstTimeOfDay = firstStartTimeOfDay;
            if (interval >= TimeSpan.FromDays(1.0))
                throw new ArgumentOutOfRangeException("interval", interval, null);
            this._interval = interval;
        }

        /// <summary>
        /// Next occurrence of the daily time strictly after now, e.g. first 02:00, now 02:00 gives
        /// tomorrow 02:00.
        /// </summary>
        public DateTime ComputeFirstStartTime(DateTime now)
        {
            DateTime dateTime = now.Date.Add(this._firstTimeOfDay);
            if (now.TimeOfDay >= this._firstTimeOfDay)
                dateTime = dateTime.AddDays(1.0);
            return dateTime;
        }

        /// <summary>
        /// Next start on the grid origin + k·interval. E.g. first 06:00, interval 4h, now 09:30:
        /// startIn = -3:30, 3:30/4h rounds down to 0, +1 gives 06:00+4h = 10:00; now 23:30 gives
        /// 17:30/4h = 4, +1 gives 06:00+20h = 02:00 the next day.
        /// </summary>
        public DateTime ComputeNextStartTime(DateTime now)
        {
            DateTime originTime = now.Date + this._firstTimeOfDay;
            TimeSpan startIn = this._firstTimeOfDay - now.TimeOfDay;
            // Whole intervals passed since the origin, rounded down (before the origin they count
            // back from it). A zero interval divides by zero here.
            long passed = -startIn.Ticks / this._interval.Ticks;
            if (passed * this._interval.Ticks > -startIn.Ticks)
                passed--;
            DateTime dateTime = originTime + TimeSpan.FromTicks((passed + 1L) * this._interval.Ticks);
            // Rolls over to the next day when the computed grid point lies before now.
            if (dateTime < now)
                dateTime = dateTime.AddDays(1.0);
            return dateTime;
        }
    }
}
