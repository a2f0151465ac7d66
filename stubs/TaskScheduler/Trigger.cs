// Stand-in for the Task Scheduler 1.0 COM wrapper's triggers (ITaskTrigger and TASK_TRIGGER): a
// trigger here is plain data that its task writes to the stand-in's task file on Save.
using System;

namespace PrivaLio.TaskScheduler
{
    public enum TriggerType
    {
        RunOnce = 0,
        Daily = 1,
        Weekly = 2,
        MonthlyDate = 3,
        MonthlyDOW = 4,
        OnIdle = 5,
        OnSystemStart = 6,
        OnLogon = 7
    }

    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 0x1,
        Monday = 0x2,
        Tuesday = 0x4,
        Wednesday = 0x8,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40
    }

    [Flags]
    public enum MonthsOfTheYear : short
    {
        January = 0x1,
        February = 0x2,
        March = 0x4,
        April = 0x8,
        May = 0x10,
        June = 0x20,
        July = 0x40,
        August = 0x80,
        September = 0x100,
        October = 0x200,
        November = 0x400,
        December = 0x800
    }

    public struct DailyInfo
    {
        public ushort daysInterval;
    }

    public struct MonthlyDOWInfo
    {
        public ushort wWhichWeek;
        public ushort rgfDaysOfTheWeek;
        public ushort rgfMonths;
    }

    public struct TypeInfo
    {
        public DailyInfo Daily;
        public MonthlyDOWInfo MonthlyDOW;
    }

    public struct TypeAndInfo
    {
        public TriggerType triggerType;
        public TypeInfo typeInfo;
    }

    /// <summary>
    /// A trigger of a task: its type with the type's data, its start time, and how long and how
    /// often it repeats within a day.
    /// </summary>
    public abstract class Trigger
    {
        protected TypeAndInfo typeAndInfo;
        internal ushort startHour;
        internal ushort startMinute;
        private int durationMinutes;
        private int intervalMinutes;

        public int DurationMinutes
        {
            get { return durationMinutes; }
            set { durationMinutes = value; SyncTrigger(); }
        }

        public int IntervalMinutes
        {
            get { return intervalMinutes; }
            set { intervalMinutes = value; SyncTrigger(); }
        }

        internal TypeAndInfo Data
        {
            get { return typeAndInfo; }
            set { typeAndInfo = value; }
        }

        /// <summary>
        /// The COM wrapper pushes each change to the scheduler here; the stand-in keeps it in the
        /// trigger until its task is saved.
        /// </summary>
        protected void SyncTrigger()
        {
        }
    }

    /// <summary>
    /// A trigger that starts at a time of day.
    /// </summary>
    public abstract class StartableTrigger : Trigger
    {
        protected void SetStartTime(ushort hour, ushort minute)
        {
            startHour = hour;
            startMinute = minute;
            SyncTrigger();
        }
    }
}
