using System;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using sessioninterfaces;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Task names, task files and registry values of the password expiration notifier. Values
    /// live under HKLM\Program.ProductRegSubKey, a task's own values in its profile's subkey.
    /// </summary>
    public static class HelperFunc
    {
        /// <summary>
        /// The first OU of an OU task, else the domain.
        /// </summary>
        public static string GetManagedObjectName(CTaskInfo ti)
        {
            return ti.IsOu && ti.OUs.Count > 0 ? (string)ti.OUs[0] : ti.StrDomainName;
        }

        public static string GetScheduledTaskName(Guid moGuid)
        {
            return moGuid.ToString() + "_Task";
        }

        /// <summary>
        /// The task file of a profile (its encoded name) in the product's data folder.
        /// </summary>
        public static string GetTaskinfoFilePath(string profile)
        {
            string folder = null;
            CollectorPathsProviderHelper.ExecuteAction(provider => folder = provider.ResolveDataPath(Program.RootRegKeyName));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, profile + ".xml");
        }

        /// <summary>
        /// The task file of a task, named by its encoded profile, as LoadTaskInfo reads it back.
        /// </summary>
        public static string GetTaskinfoFilePath(CTaskInfo ti)
        {
            return GetTaskinfoFilePath(ti.Profile.ConvertNormalToEncodedManObjName());
        }

        /// <summary>
        /// Deletes the task's file and its scheduled task.
        /// </summary>
        public static void RemoveTaskInfo(CTaskInfo ti)
        {
            File.Delete(GetTaskinfoFilePath(ti));
            ScheduledTasksWraper.RemoveTask(GetScheduledTaskName(ti.MoGuid));
        }

        public static object GetRegistryValue(string name)
        {
            return GetRegistryValue(null, name);
        }

        /// <summary>
        /// A value of the product key, or of a profile's subkey; null when either is missing.
        /// </summary>
        public static object GetRegistryValue(string profile, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetKeyPath(profile)))
            {
                return key?.GetValue(name);
            }
        }

        public static void SetRegistryValue(string profile, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(GetKeyPath(profile)))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// A folder the product key names (such as InstallDir), ending with a separator; empty when
        /// it is not set.
        /// </summary>
        public static string GetPath(string name)
        {
            string path = GetRegistryValue(name) as string;
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// This machine's name with its DNS domain, when it has one.
        /// </summary>
        public static string GetLocalFqdn()
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            return string.IsNullOrEmpty(properties.DomainName) ? properties.HostName : properties.HostName + "." + properties.DomainName;
        }

        private static string GetKeyPath(string profile)
        {
            return string.IsNullOrEmpty(profile) ? Program.ProductRegSubKey : Program.ProductRegSubKey + profile.ConvertNormalToEncodedManObjName();
        }
    }

    public static class ScheduledTasksWraper
    {
        /// <summary>
        /// Creates the task or updates it: it runs the engine module beside this program with the
        /// given parameters, daily at 3:00 unless it has triggers already.
        /// </summary>
        public static void UpdateTask(string taskName, string moName, bool enabled, string parameters)
        {
            using (var tasks = new PrivaLio.TaskScheduler.ScheduledTasks())
            using (PrivaLio.TaskScheduler.Task task = tasks.OpenTask(taskName) ?? tasks.CreateTask(taskName))
            {
                string folder = Path.GetDirectoryName(typeof(ScheduledTasksWraper).Assembly.Location);
                task.ApplicationName = Path.Combine(folder, Program.EngineModuleName);
                task.WorkingDirectory = folder;
                task.Parameters = parameters;
                task.SetAccountInformation(string.Empty, null);
                if (enabled)
                    task.Flags &= ~PrivaLio.TaskScheduler.TaskFlags.Disabled;
                else
                    task.Flags |= PrivaLio.TaskScheduler.TaskFlags.Disabled;
                task.Comment = "Task generated for : " + moName;
                if (task.Triggers.Count == 0)
                    task.Triggers.Add(new PrivaLio.TaskScheduler.DailyTrigger(3, 0, 1));
                task.Save();
            }
        }

        /// <summary>
        /// Deletes the task when there is one.
        /// </summary>
        public static void RemoveTask(string taskName)
        {
            using (var tasks = new PrivaLio.TaskScheduler.ScheduledTasks())
                tasks.DeleteTask(taskName);
        }

        /// <summary>
        /// Shows the task's schedule pages and saves what they change; false when there is no such
        /// task.
        /// </summary>
        public static bool ShowPropertySchedulePages(string taskName)
        {
            PrivaLio.TaskScheduler.Task task = null;
            try
            {
                task = new PrivaLio.TaskScheduler.ScheduledTasks().OpenTask(taskName);
            }
            catch (ArgumentException)
            {
            }
            if (task == null)
                return false;
            using (task)
            {
                if (task.DisplayPropertySheet(PrivaLio.TaskScheduler.Task.PropPages.Schedule))
                    task.Save();
            }
            return true;
        }

        /// <summary>
        /// Whether the scheduled task is disabled; defaultStatus when it cannot be opened.
        /// </summary>
        public static bool IsTaskDisabled(string taskName, bool defaultStatus)
        {
            PrivaLio.TaskScheduler.Task task = null;
            try
            {
                task = new PrivaLio.TaskScheduler.ScheduledTasks().OpenTask(taskName);
            }
            catch (ArgumentException)
            {
            }
            using (task)
            {
                return task == null ? defaultStatus : (task.Flags & PrivaLio.TaskScheduler.TaskFlags.Disabled) == PrivaLio.TaskScheduler.TaskFlags.Disabled;
            }
        }
    }
}
