// Stand-in for the Task Scheduler 1.0 COM wrapper's task folder (ITaskScheduler over %WINDIR%\Tasks):
// the tasks are XML files in the folder named by the TASKSCHEDULER_STANDIN_DIR environment
// variable, else in "Scheduled Tasks" under the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PrivaLio.TaskScheduler
{
    public class ScheduledTasks : IDisposable
    {
        private readonly string folder;

        public ScheduledTasks()
        {
            folder = Environment.GetEnvironmentVariable("TASKSCHEDULER_STANDIN_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Scheduled Tasks");
            Directory.CreateDirectory(folder);
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder, name + ".job");
        }

        /// <summary>
        /// A new task of this name, kept once it is saved; an existing one gives ArgumentException.
        /// </summary>
        public Task CreateTask(string name)
        {
            if (File.Exists(PathOf(name)))
                throw new ArgumentException("The task " + name + " already exists.");
            return new Task(PathOf(name), new TaskFile());
        }

        /// <summary>
        /// The saved task of this name, or null when there is none.
        /// </summary>
        public Task OpenTask(string name)
        {
            if (!File.Exists(PathOf(name)))
                return null;
            using (FileStream stream = new FileStream(PathOf(name), FileMode.Open, FileAccess.Read))
            {
                return new Task(PathOf(name), (TaskFile)new XmlSerializer(typeof(TaskFile)).Deserialize(stream));
            }
        }

        public bool DeleteTask(string name)
        {
            if (!File.Exists(PathOf(name)))
                return false;
            File.Delete(PathOf(name));
            return true;
        }

        public string[] GetTaskNames()
        {
            List<string> names = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*.job"))
                names.Add(Path.GetFileName(file));
            return names.ToArray();
        }

        public void Dispose()
        {
        }
    }
}
