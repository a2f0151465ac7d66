using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using SCMLib.Properties;
using SCMLib.TaskScheduler.Interop;

namespace EllaVan.Win32.TaskScheduler
{
    /// <summary>
    /// Holds a COM object of the Task Scheduler and releases it on Dispose.
    /// </summary>
    internal abstract class ComHolder : IDisposable
    {
        private object comObject;

        protected ComHolder(object comObject)
        {
            this.comObject = comObject;
        }

        /// <summary>
        /// Disposes the wrappers this one made before its own COM object is released.
        /// </summary>
        protected virtual void ReleaseManagedData()
        {
        }

        public void Dispose()
        {
            ReleaseManagedData();
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
            comObject = null;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A connection to the Task Scheduler service of a computer.
    /// </summary>
    internal sealed class TaskService : ComHolder
    {
        private readonly ITaskService service;
        private TaskFolder rootFolder;

        public TaskService(string targetServer) : this(CreateService())
        {
            service.Connect(string.IsNullOrEmpty(targetServer) ? null : targetServer, null, null, null);
        }

        private TaskService(ITaskService service) : base(service)
        {
            this.service = service;
        }

        private static ITaskService CreateService()
        {
            return (ITaskService)new TaskSchedulerClass();
        }

        internal ITaskService Service
        {
            get { return service; }
        }

        public TaskFolder RootFolder
        {
            get { return rootFolder ?? (rootFolder = new TaskFolder(service.GetFolder(@"\"))); }
        }

        /// <summary>
        /// The highest Task Scheduler version the connected service supports (major in the high word).
        /// </summary>
        public Version GetVersion()
        {
            uint v = service.HighestVersion;
            return new Version((int)(v >> 16), (int)(v & 0xFFFF));
        }

        /// <summary>
        /// The Task Scheduler version this machine supports.
        /// </summary>
        public static Version GetLocalVersion()
        {
            using (var local = new TaskService((string)null))
                return local.GetVersion();
        }

        protected override void ReleaseManagedData()
        {
            rootFolder?.Dispose();
        }
    }

    internal sealed class TaskFolder : ComHolder
    {
        private readonly ITaskFolder folder;

        internal TaskFolder(ITaskFolder folder) : base(folder)
        {
            this.folder = folder;
        }

        public string Name
        {
            get { return folder.Name; }
        }

        public string Path
        {
            get { return folder.Path; }
        }

        /// <summary>
        /// The tasks of the folder, hidden ones included.
        /// </summary>
        public TaskCollection Tasks
        {
            get { return new TaskCollection(folder.GetTasks(1)); }
        }

        public IEnumerable<TaskFolder> SubFolders
        {
            get
            {
                ITaskFolderCollection folders = folder.GetFolders(0);
                try
                {
                    foreach (object f in folders)
                        yield return new TaskFolder((ITaskFolder)f);
                }
                finally
                {
                    Marshal.ReleaseComObject(folders);
                }
            }
        }
    }

    internal sealed class TaskCollection : ComHolder, IEnumerable<Task>
    {
        private readonly IRegisteredTaskCollection tasks;

        internal TaskCollection(IRegisteredTaskCollection tasks) : base(tasks)
        {
            this.tasks = tasks;
        }

        public IEnumerator<Task> GetEnumerator()
        {
            foreach (object t in tasks)
                yield return new Task((IRegisteredTask)t);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A registered task.
    /// </summary>
    internal sealed class Task : ComHolder
    {
        private readonly IRegisteredTask task;
        private TaskDefinition definition;

        internal Task(IRegisteredTask task) : base(task)
        {
            this.task = task;
        }

        public string Name
        {
            get { return task.Name; }
        }

        public string Path
        {
            get { return task.Path; }
        }

        public bool Enabled
        {
            get { return task.Enabled; }
        }

        public TaskState State
        {
            get { return task.State; }
        }

        public DateTime LastRunTime
        {
            get { return task.LastRunTime; }
        }

        public DateTime NextRunTime
        {
            get { return task.NextRunTime; }
        }

        public string XmlText
        {
            get { return task.Xml; }
        }

        public TaskDefinition Definition
        {
            get { return definition ?? (definition = new TaskDefinition(task.Definition)); }
        }

        protected override void ReleaseManagedData()
        {
            definition?.Dispose();
        }

        /// <summary>
        /// An XML duration ("PT1H30M") as a TimeSpan; empty or missing gives zero.
        /// </summary>
        internal static TimeSpan StringToTimeSpan(string input)
        {
            if (string.IsNullOrEmpty(input))
                return TimeSpan.Zero;
            return XmlConvert.ToTimeSpan(input);
        }
    }

    internal sealed class TaskDefinition : ComHolder
    {
        private readonly ITaskDefinition definition;
        private TaskSettings settings;

        internal TaskDefinition(ITaskDefinition definition) : base(definition)
        {
            this.definition = definition;
        }

        public TaskPrincipal Principal
        {
            get { return new TaskPrincipal(definition.Principal); }
        }

        public TaskRegistrationInfo RegistrationInfo
        {
            get { return new TaskRegistrationInfo(definition.RegistrationInfo); }
        }

        public ActionCollection Actions
        {
            get { return new ActionCollection(definition.Actions); }
        }

        public TriggerCollection Triggers
        {
            get { return new TriggerCollection(definition.Triggers); }
        }

        public TaskSettings Settings
        {
            get { return settings ?? (settings = new TaskSettings(definition.Settings)); }
        }

        protected override void ReleaseManagedData()
        {
            settings?.Dispose();
        }
    }

    internal sealed class TaskPrincipal : ComHolder
    {
        private readonly IPrincipal principal;

        internal TaskPrincipal(IPrincipal principal) : base(principal)
        {
            this.principal = principal;
        }

        public string UserId
        {
            get { return principal.UserId; }
        }

        public string GroupId
        {
            get { return principal.GroupId; }
        }
    }

    internal sealed class TaskRegistrationInfo : ComHolder
    {
        private readonly IRegistrationInfo info;

        internal TaskRegistrationInfo(IRegistrationInfo info) : base(info)
        {
            this.info = info;
        }

        public string Author
        {
            get { return info.Author; }
        }

        public string Description
        {
            get { return info.Description; }
        }
    }

    /// <summary>
    /// An action the wrappers show only by its id (e-mail, message, COM handler).
    /// </summary>
    internal sealed class UnsupportedAction : Action
    {
        internal UnsupportedAction(IAction iAction) : base(iAction)
        {
        }
    }

    internal sealed class TriggerCollection : ComHolder, IEnumerable<Trigger>
    {
        private readonly ITriggerCollection triggers;

        internal TriggerCollection(ITriggerCollection triggers) : base(triggers)
        {
            this.triggers = triggers;
        }

        public IEnumerator<Trigger> GetEnumerator()
        {
            foreach (object t in triggers)
                yield return Trigger.CreateTrigger((ITrigger)t);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A trigger of a task, shown as the text of its kind.
    /// </summary>
    internal abstract class Trigger : IDisposable
    {
        private ITrigger trigger;

        protected ITrigger ComTrigger
        {
            get { return trigger; }
        }

        protected abstract string V2GetTriggerString(string separator = "G");

        public override string ToString()
        {
            return V2GetTriggerString();
        }

        internal static Trigger CreateTrigger(ITrigger iTrigger)
        {
            Trigger result;
            switch (iTrigger.Type)
            {
                case TaskTriggerType.Boot:
                    result = new BootTrigger();
                    break;
                case TaskTriggerType.Idle:
                    result = new IdleTrigger();
                    break;
                default:
                    result = new OtherTrigger();
                    break;
            }
            result.trigger = iTrigger;
            return result;
        }

        public void Dispose()
        {
            if (trigger != null && Marshal.IsComObject(trigger))
                Marshal.ReleaseComObject(trigger);
            trigger = null;
        }

        /// <summary>
        /// A trigger of any other kind, shown as its kind and start.
        /// </summary>
        private sealed class OtherTrigger : Trigger
        {
            protected override string V2GetTriggerString(string separator = "G")
            {
                return string.Format(TaskSchedulerResources.TriggerOther, ComTrigger.Type, ComTrigger.StartBoundary);
            }
        }
    }
}
