/*
 * Manages scheduled tasks that run the engine module from the executing directory. UpdateTask
 * opens or creates a task through CreateTask, sets its parameters, adds a daily trigger only if
 * the task has none, saves it and disposes it. RemoveTask deletes a task only if it appears in the
 * listed task files. OpenTask turns an ArgumentException into null, which lets
 * ShowPropertySchedulePages and IsTaskDisabled treat a missing task as a normal case. Other errors
 * from the scheduler library are passed on to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using System.Security.Principal;
using PrivaLio.TaskScheduler;

namespace Ellavan.IUT.Library
{
    //Throws Exceptions
    public static class ScheduledTasksWraper
    {
        /// <summary>
        /// Task names carry a "_Task" suffix here. The name is first checked against the listed
        /// tasks (their .job file names), so removing a task that is missing does nothing.
        /// </summary>
        public static void RemoveTask(string name)
        {
            string taskName;
            using (ScheduledTasks tasks = new ScheduledTasks())
            {
                taskName = name + "_Task";
                List<string> taskList = new List<string>(tasks.GetTaskNames());
                if (taskList.Contains(taskName + ".job"))
                    tasks.DeleteTask(taskName);
            }
        }

        /// <summary>
        /// The name is used exactly as given, with no "_Task" suffix added as RemoveTask does.
        /// Existing triggers are kept, and the default daily trigger is added only when the task
        /// has none, so calling this again does not stack triggers.
        /// </summary>
        public static void UpdateTask(string taskName, string moName, bool enabled, string parametrs)
        {
            Task t = null;
            try
            {
                t = CreateTask(taskName, moName, enabled);
                t.Parameters = parametrs;
                if (t.Triggers.Count == 0)
                    t.Triggers.Add(new DailyTrigger(3, 0, 1));
                t.Save();
            }
            finally
            {
                // The task is disposed even when Save or a setter throws. It stays null if
                // CreateTask itself threw, because CreateTask disposes its own task on failure.
                t?.Dispose();
            }
        }

        /// <summary>
        /// Returns an existing task with this name, or a new one, set up to run the engine module
        /// from the executing directory. The ScheduledTasks object is always disposed here, while
        /// ownership of the returned task passes to the caller. On any exception the task is
        /// disposed and the exception rethrown.
        /// </summary>
        static private Task CreateTask(string taskName, string moName, bool enabled)
        {
            ScheduledTasks ts = null;
            Task t = null;
            try
            {
                ts = new ScheduledTasks();
                t = ts.OpenTask(taskName) ?? ts.CreateTask(taskName);

                t.ApplicationName = Path.Combine(HelperFunc.GetExcutingDirectory(), Globals.EngineModuleName);
                t.WorkingDirectory = HelperFunc.GetExcutingDirectory();
                t.SetAccountInformation(string.Empty, null);
                // Only the Disabled bit is cleared or set; all other task flags keep their current
                // values.
                if (enabled)
                    t.Flags &= ~TaskFlags.Disabled;
                else
                    t.Flags |= TaskFlags.Disabled;
                t.Comment = "Task generated for : " + moName + " at ";
                return t;
            }
            catch (Exception)
            {
                t?.Dispose();
                throw;
            }
            finally
            {
                ts?.Dispose();
            }
        }



        /// <summary>
        /// Returns false only when the task cannot be opened. Otherwise it shows the Schedule page
        /// and returns true, whether or not the user saved changes.
        /// </summary>
        public static bool ShowPropertySchedulePages(string taskName)
        {
            Task t = OpenTask(taskName);
            if (t == null)
                return false;
            ShowSchedulePropertySheet(t, Task.PropPages.Schedule);
            return true;
        }

        private static void ShowSchedulePropertySheet(Task t, Task.PropPages prop)
        {
            // Changes made in the sheet are saved only when DisplayPropertySheet returns true.
            if (t.DisplayPropertySheet(prop))
            {
                t.Save();
            }
        }

        /// <summary>
        /// An ArgumentException from OpenTask is read as "task not found" and gives null; any other
        /// exception reaches the caller.
        /// </summary>
        private static Task OpenTask(string taskName)
        {
            Task result = null;
            try
            {
                result = new ScheduledTasks().OpenTask(taskName);
            }
            catch (ArgumentException)
            {
                //task not found, return null
            }
            return result;
        }

        /// <summary>
        /// Returns defaultStatus when the task cannot be opened; a using block on a null task skips
        /// Dispose, so no check is needed before it.
        /// </summary>
        public static bool IsTaskDisabled(string taskName, bool defaultStatus)
        {
            bool result = defaultStatus;
            using (Task task = OpenTask(taskName))
            {
                if (task != null)
                {
                    bool flg = (task.Flags & TaskFlags.Disabled) == TaskFlags.Disabled;
                    result = flg;
                }
            }
            return result;
        }


    }
}
