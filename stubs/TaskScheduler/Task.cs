// Stand-in for the Task Scheduler 1.0 COM wrapper's task (ITask): Windows' scheduler is not here,
// so a task is kept as an XML file in the stand-in's task folder (see ScheduledTasks) and nothing
// runs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PrivaLio.TaskScheduler
{
    [Flags]
    public enum TaskFlags
    {
        Interactive = 0x1,
        DeleteWhenDone = 0x2,
        Disabled = 0x4,
        StartOnlyIfIdle = 0x10,
        KillOnIdleEnd = 0x20,
        DontStartIfOnBatteries = 0x40,
        KillIfGoingOnBatteries = 0x80,
        RunOnlyIfDocked = 0x100,
        Hidden = 0x200,
        RunIfConnectedToInternet = 0x400,
        RestartOnIdleResume = 0x800,
        SystemRequired = 0x1000,
        RunOnlyIfLoggedOn = 0x2000
    }

    public class Task : IDisposable
    {
        public enum PropPages
        {
            Task = 0x01,
            Schedule = 0x02,
            Settings = 0x04
        }

        private readonly string path;
        private TaskFile data;
        private readonly TriggerList triggers = new TriggerList();

        internal Task(string path, TaskFile data)
        {
            this.path = path;
            this.data = data;
            foreach (TriggerFile t in data.Triggers)
                triggers.Add(t.ToTrigger());
        }

        public string ApplicationName
        {
            get { return data.ApplicationName; }
            set { data.ApplicationName = value; }
        }

        public string WorkingDirectory
        {
            get { return data.WorkingDirectory; }
            set { data.WorkingDirectory = value; }
        }

        public string Parameters
        {
            get { return data.Parameters; }
            set { data.Parameters = value; }
        }

        public string Comment
        {
            get { return data.Comment; }
            set { data.Comment = value; }
        }

        public TaskFlags Flags
        {
            get { return data.Flags; }
            set { data.Flags = value; }
        }

        public TaskStatus Status
        {
            get
            {
                if ((data.Flags & TaskFlags.Disabled) == TaskFlags.Disabled)
                    return TaskStatus.Disabled;
                if (triggers.Count == 0)
                    return TaskStatus.NoTriggers;
                return TaskStatus.Ready;
            }
        }

        public TriggerList Triggers
        {
            get { return triggers; }
        }

        /// <summary>
        /// The password is not kept; an empty account name means the system account.
        /// </summary>
        public void SetAccountInformation(string accountName, string password)
        {
            data.AccountName = accountName;
        }

        public string GetAccountInformation()
        {
            return data.AccountName;
        }

        /// <summary>
        /// There are no scheduler property pages here: nothing is shown and nothing changed.
        /// </summary>
        public bool DisplayPropertySheet(PropPages pages)
        {
            return false;
        }

        public void Save()
        {
            data.Triggers.Clear();
            foreach (Trigger t in triggers)
                data.Triggers.Add(TriggerFile.FromTrigger(t));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(TaskFile)).Serialize(stream, data);
            }
        }

        public void Delete()
        {
            File.Delete(path);
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class TriggerList : IEnumerable
    {
        private readonly List<Trigger> items = new List<Trigger>();

        public int Count
        {
            get { return items.Count; }
        }

        public Trigger this[int index]
        {
            get { return items[index]; }
        }

        public int Add(Trigger trigger)
        {
            items.Add(trigger);
            return items.Count - 1;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// What the stand-in keeps of a task in its file.
    /// </summary>
    public class TaskFile
    {
        public string ApplicationName = string.Empty;
        public string WorkingDirectory = string.Empty;
        public string Parameters = string.Empty;
        public string Comment = string.Empty;
        public string AccountName = string.Empty;
        public TaskFlags Flags;
        public List<TriggerFile> Triggers = new List<TriggerFile>();
    }

    /// <summary>
    /// What the stand-in keeps of a trigger in its task's file.
    /// </summary>
    public class TriggerFile
    {
        public TriggerType Type;
        public ushort StartHour;
        public ushort StartMinute;
        public ushort DaysInterval;
        public ushort WhichWeek;
        public ushort DaysOfTheWeek;
        public ushort Months;
        public int DurationMinutes;
        public int IntervalMinutes;

        internal static TriggerFile FromTrigger(Trigger t)
        {
            TriggerFile f = new TriggerFile();
            f.Type = t.Data.triggerType;
            f.StartHour = t.startHour;
            f.StartMinute = t.startMinute;
            f.DaysInterval = t.Data.typeInfo.Daily.daysInterval;
            f.WhichWeek = t.Data.typeInfo.MonthlyDOW.wWhichWeek;
            f.DaysOfTheWeek = t.Data.typeInfo.MonthlyDOW.rgfDaysOfTheWeek;
            f.Months = t.Data.typeInfo.MonthlyDOW.rgfMonths;
            f.DurationMinutes = t.DurationMinutes;
            f.IntervalMinutes = t.IntervalMinutes;
            return f;
        }

        internal Trigger ToTrigger()
        {
            Trigger t;
            if (Type == TriggerType.MonthlyDOW)
                t = new MonthlyDOWTrigger((short)StartHour, (short)StartMinute, (DaysOfTheWeek)DaysOfTheWeek, (WhichWeek)WhichWeek, (MonthsOfTheYear)Months);
            else
                t = new DailyTrigger((short)StartHour, (short)StartMinute, (short)DaysInterval);
            TypeAndInfo data = t.Data;
            data.triggerType = Type;
            t.Data = data;
            t.DurationMinutes = DurationMinutes;
            t.IntervalMinutes = IntervalMinutes;
            return t;
        }
    }
}
