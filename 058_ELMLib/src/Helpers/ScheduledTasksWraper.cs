/*
 * Manages scheduled tasks, one per managed object, that run ELMService.exe from the library
 * directory. UpdateTask goes through GetTask, which opens or creates the task and sets its
 * program, folder, enabled flag and comment; UpdateTask then adds a default trigger if needed and
 * saves. The other methods look a task up by name and read or edit it, treating a task that can't
 * be opened as absent.
 */
using System;
using PrivaLio.TaskScheduler;
using System.Collections.Generic;
using System.IO;


namespace ELMLib.Helpers
{
    public static class ScheduledTasksWraper
    {
        /// <summary>
        /// Listed names carry a .job suffix, so it is added before the lookup. A name that isn't
        /// listed is left alone without error.
        /// </summary>
        public static void RemoveTask(string name)
        {
            // Create a new instance of the ScheduledTasks object.
            using (var tasks = new ScheduledTasks())
            {
                var taskName = name + ".job";

                List<String> taskNames = new List<string>(tasks.GetTaskNames());
                if (taskNames.Contains(taskName))
                {
                    tasks.DeleteTask(taskName);
                }
            };
        }

        /// <summary>
        /// Updates TaskScheduler for task with the specified name.
        /// </summary>
        public static void UpdateTask(string taskName, string moName, bool enabled, string parametrs)
        {
            using (Task task = GetTask(taskName, moName, enabled))
            {
                task.Parameters = parametrs;

                // The default trigger is added only when the task has none, so an existing
                // schedule is kept on later updates. It starts one minute from now (called at
                // 23:59, it starts at 00:00) and repeats every 10 minutes for 1430 minutes each
                // day.
                if (task.Triggers.Count == 0)
                {
                    DateTime defaultTime = DateTime.Now;
                    DateTime nextEndTime = defaultTime.AddMinutes(1);

                    task.Triggers.Add(new DailyTrigger(Convert.ToInt16(nextEndTime.Hour), Convert.ToInt16(nextEndTime.Minute), 1) { DurationMinutes = 1430, IntervalMinutes = 10 });
                }

                task.Save();
            }
        }

        /// <summary>
        /// The caller owns the returned task and must dispose it. If any setting throws, the task
        /// obtained so far is disposed before the exception is rethrown.
        /// </summary>
        private static Task GetTask(string taskName, string moName, bool enabled)
        {
            Task newTask = null;
            try
            {
                using (ScheduledTasks tasks = new ScheduledTasks())
                {
                    Task task = tasks.OpenTask(taskName);
                    if (task == null)
                        newTask = tasks.CreateTask(taskName);
                    else
                        newTask = task;

                    newTask.ApplicationName = Path.Combine(Helper.GetLibDirectory(), "ELMService.exe");
                    newTask.WorkingDirectory = Helper.GetLibDirectory();

                    newTask.SetAccountInformation(string.Empty, null);

                    if (enabled)
                        newTask.Flags = newTask.Flags &(~(TaskFlags.Disabled));
                    else
                        newTask.Flags = newTask.Flags | TaskFlags.Disabled;

                    newTask.Comment = "ELM Task For '" + moName + "' Managed object";
                }
                return newTask;
            }
            catch (Exception)
            {
                if (newTask != null)
                {
                    newTask.Dispose();
                }
                throw;
            }
        }

        public static bool ShowPropertySchedulePages(string taskName)
        {
            Task task = GetEllavanTask(taskName);
            if (task == null)
                return false;
            ShowPropertyPages(task, Task.PropPages.Schedule);
            return true;
        }

        /// <summary>
        /// Saves only when DisplayPropertySheet returns true. ShowPropertySchedulePages still
        /// returns true in either case once the task exists.
        /// </summary>
        private static void ShowPropertyPages(Task task, Task.PropPages pageType)
        {
            if (task.DisplayPropertySheet(pageType))
                task.Save();
        }

        /// <summary>
        /// Returns null when OpenTask returns null or throws ArgumentException; other exceptions
        /// propagate.
        /// </summary>
        private static Task GetEllavanTask(string taskName)
        {
            Task task = null;
            try
            {
                var tasks = new ScheduledTasks();
                Task newTask = tasks.OpenTask(taskName);
                task = newTask;
            }
            catch (ArgumentException)
            {
                
            }
            return task;
        }

        /// <summary>
        /// Returns defaultStatus when the task can't be opened. A null task in the using block is
        /// simply not disposed, which C# allows.
        /// </summary>
        public static bool IsTaskDisabled(string taskName, bool defaultStatus)
        {
            bool res = defaultStatus;
            using (Task task = GetEllavanTask(taskName))
            {
                if (task != null)
                {
                    bool disabled = (task.Flags & TaskFlags.Disabled) == TaskFlags.Disabled;
                    res = disabled;
                }
            }

            return res;
        }
    }
}
