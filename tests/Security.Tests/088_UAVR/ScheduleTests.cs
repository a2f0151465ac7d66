using System;
using Ellavan.UAVR.Common.Helpers;
using Xunit;

namespace Security.Tests.UavrCommon
{
    public class ScheduleTests
    {
        [Fact]
        public void FixedScheduleKeepsItsDailyGridAcrossMidnight()
        {
            var schedule = new FixedSchedule(TimeSpan.FromHours(6), TimeSpan.FromHours(4));
            var lateEvening = new DateTime(2026, 12, 31, 23, 30, 0);

            Assert.Equal(new DateTime(2027, 1, 1, 2, 0, 0), schedule.ComputeNextStartTime(lateEvening));
            Assert.Equal(new DateTime(2027, 1, 1, 6, 0, 0), schedule.ComputeFirstStartTime(lateEvening));
            Assert.Equal(new DateTime(2026, 12, 31, 14, 0, 0), schedule.ComputeNextStartTime(new DateTime(2026, 12, 31, 11, 0, 0)));
            Assert.Equal(new DateTime(2026, 12, 31, 6, 0, 0), schedule.ComputeNextStartTime(new DateTime(2026, 12, 31, 3, 0, 0)));
        }

        [Fact]
        public void SlidingScheduleCountsIntervalsFromItsFirstStart()
        {
            var schedule = new SlidingSchedule(TimeSpan.FromHours(22), TimeSpan.FromHours(3));
            DateTime first = schedule.ComputeFirstStartTime(new DateTime(2026, 12, 31, 22, 0, 0));

            Assert.Equal(new DateTime(2027, 1, 1, 22, 0, 0), first);
            Assert.Equal(first, schedule.ComputeNextStartTime(first, first.AddHours(-1)));
            Assert.Equal(new DateTime(2027, 1, 2, 4, 0, 0), schedule.ComputeNextStartTime(first, new DateTime(2027, 1, 2, 1, 0, 0)));
        }

        [Fact]
        public void OnlyTheSlidingScheduleTakesAWholeDay()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new FixedSchedule(TimeSpan.Zero, TimeSpan.FromDays(1)));
            Assert.Equal(TimeSpan.FromDays(1), new SlidingSchedule(TimeSpan.Zero, TimeSpan.FromDays(1)).Interval);
        }
    }
}
