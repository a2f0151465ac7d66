using System;
using System.Collections.Generic;
using System.Globalization;
using PrivaLio.TaskScheduler;

namespace ELMLib
{
    /// <summary>
    /// Small helpers of the event log manager's programs.
    /// </summary>
    public static class Funcs
    {
        public static bool IsFlag(uint flags, uint flag)
        {
            return (flags & flag) == flag;
        }

        /// <summary>
        /// The name an exported log gets: server, log and the exported time window.
        /// </summary>
        public static string EvtFileName(string server, string log, DateTime from, DateTime to)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2:yyyyMMddHHmmss}-{3:yyyyMMddHHmmss}", server, log, from, to);
        }

        /// <summary>
        /// The computer the reports and alerts are generated on.
        /// </summary>
        public static string GetServerWhereGeneratedString()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// The managed objects' collection tasks in the task scheduler (named as Helper.GetScheduledTaskName
        /// names them); the caller disposes them.
        /// </summary>
        public static List<Task> GetSheduleTasks()
        {
            var result = new List<Task>();
            using (var tasks = new ScheduledTasks())
            {
                foreach (string name in tasks.GetTaskNames())
                {
                    if (!name.StartsWith("ELM {", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // The scheduler lists tasks by file name (with .job) and opens them by task name.
                    Task task = tasks.OpenTask(System.IO.Path.GetFileNameWithoutExtension(name));
                    if (task != null)
                        result.Add(task);
                }
            }
            return result;
        }
    }
}
