using System;
using System.Collections.Generic;
using EllaVan.Win32.TaskScheduler;
using SCMLib.Impl;
using SCMLib.Properties;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Builds one audit record per scheduled task of a remote server, plus one failed record when
    /// the task list cannot be read at all.
    /// </summary>
    internal static class ScheduledTaskCollector
    {
        #region Consts

        public const string ClassName = "ScheduledTasksClass";
        public const string Name = "Name";
        public const string Parameters = "Parameters";
        public const string Status = "Status";
        public const string NextRunTime = "NextRunTime";
        public const string Priority = "Priority";
        public const string MostRecentRunTime = "MostRecentRunTime";
        public const string MaxRunTimeLimited = "MaxRunTimeLimited";
        public const string MaxRunTime = "MaxRunTime";
        public const string IdleWaitMinutes = "IdleWaitMinutes";
        public const string IdleWaitDeadlineMinutes = "IdleWaitDeadlineMinutes";
        public const string Hidden = "Hidden";
        public const string Flags = "Flags";
        public const string Creator = "Creator";
        public const string Comment = "Comment";
        public const string ApplicationName = "ApplicationName";
        public const string AccountName = "AccountName";
        public const string AccountSID = "AccountSID";
        public const string WorkingDirectory = "WorkingDirectory";
        public const string Triggers = "Triggers";
        public const string Enabled = "Enabled";
        public const string Namespace = @"root\cimv2";

        #endregion

        #region Fields

        /// <summary>
        /// Thread-static so concurrent collections on different threads each log the
        /// missing-definition warning once per Collect call.
        /// </summary>
        [ThreadStatic]
        private static bool _missingDefinitionLogged;

        #endregion

        #region Public methods

        public static IEnumerable<RecordBuilder> Collect(
            string serverName,
            ErrorHandler errorHandler,
            bool isServiceAccount)
        {
            // An empty server name yields no records at all, not even a failed one.
            if (string.IsNullOrEmpty(serverName))
                yield break;
            RecordBuilder record = new RecordBuilder(serverName, @"root\cimv2", "ScheduledTasksClass");
            using (TaskService ts = new TaskService(serverName))
            {
                // A true result only produces a warning; collection still goes on.
                if (CheckLibraryVersion(serverName, ts))
                {
                    if (errorHandler != null)
                    {
                        errorHandler(Resources.TargetTaskSchedulerLibraryVersionIsHigher, 0, record, "ScheduledTasksClass");
                    }
                }

                List<TaskInformation> scheduledTasksList = null;
                try
                {
                    try
                    {
                        scheduledTasksList = GetTaskInformationList(serverName, ts, isServiceAccount);
                    }
                    catch (Exception ex)
                    {
                        string msg = string.Format(Resources.ScheduledTasksProvError, ex.Message, "ScheduledTasksClass");
                        int errorcode = ServerInfoProvider.GetVaildErrorCodeFromException(ex);
                        // Tracing only happens when there is no handler or the handler returns
                        // true.
                        if (errorHandler == null || errorHandler(msg, errorcode, record, "ScheduledTasksClass"))
                            Tracer.TraceInfo(string.Format("Cannot retrieve scheduled tasks list. Exception Type: {0}; Error: {1}", ex.GetType(), ex.Message));
                    }

                    // A null list means the whole query failed, so a single failed record stands
                    // for the class and enumeration stops.
                    if (scheduledTasksList == null)
                    {
                        record.IsFailed = true;
                        yield return record;
                        yield break;
                    }

                    Dictionary<string, string> accounDictionary = new Dictionary<string, string>();
                    Dictionary<string, string> sidDictionary = new Dictionary<string, string>();

                    // Reset per run so each collection logs the first missing-definition error
                    // again.
                    _missingDefinitionLogged = false;

                    foreach (TaskInformation ti in scheduledTasksList)
                    {
                        // Cleared first so the catch can tell whether the record was created
                        // before the failure.
                        record = null;
                        try
                        {
                            record = new RecordBuilder(serverName, "root\\cimv2", "ScheduledTasksClass");

                            // The key is folder path plus task name, so tasks with the same name
                            // in different folders stay distinct.
                            record.SetKeyProperty("Name", ti.FolderName + ti.Name);
                            record.AddProperty("Name", ti.FolderName + ti.Name);
                            record.AddProperty("Parameters", ti.Parameters);
                            record.AddProperty("Status", ti.Status);
                            record.AddProperty("NextRunTime", ti.NextRunTime);
                            record.AddProperty("Priority", ti.Priority);
                            record.AddProperty("MostRecentRunTime", ti.MostRecentRunTime);
                            record.AddProperty("MaxRunTimeLimited", ti.MaxRunTimeLimited);
                            record.AddProperty("MaxRunTime", ti.MaxRunTime);
                            record.AddProperty("IdleWaitMinutes", ti.IdleWaitMinutes);
                            record.AddProperty("IdleWaitDeadlineMinutes", ti.IdleWaitDeadlineMinutes);
                            record.AddProperty("Hidden", ti.Hidden);
                            record.AddProperty("Flags", ti.Flags);
                            record.AddProperty("Creator", ti.Creator);
                            record.AddProperty("Comment", ti.Comment);
                            record.AddProperty("ApplicationName", ti.ApplicationName);
                            // The two dictionaries are shared across all tasks of this run, so
                            // account and SID lookups can be reused between tasks.
                            record.AddProperty("AccountName", ti.AccountName(accounDictionary, sidDictionary));
                            record.AddProperty("AccountSID", ti.AccountSid(sidDictionary));
                            record.AddProperty("WorkingDirectory", ti.WorkingDirectory);
                            record.AddProperty("Triggers", ti.Triggers);
                            record.AddProperty("Enabled", ti.Enabled.ToString());
                        }
                        catch (Exception ex)
                        {
                            // COM errors other than 0x80041318 go to the error handler; 0x80041318
                            // itself falls through to the branches below.
                            if (ex is System.Runtime.InteropServices.COMException && (ex as System.Runtime.InteropServices.COMException).ErrorCode != unchecked((int)0x80041318))
                            {
                                if (errorHandler != null)
                                {
                                    string msg = string.Format(Resources.ScheduledTasksProvError, ex.Message, "ScheduledTasksClass/" + ti.Name);
                                    int errorcode = ServerInfoProvider.GetVaildErrorCodeFromException(ex);
                                    if (errorHandler(msg, errorcode, record, "ScheduledTasksClass"))
                                        Tracer.TraceFormatInfo("Cannot retrieve scheduled task data of the target. Exception: {0}", ex);
                                }
                            }
                            else if (ex is System.Runtime.InteropServices.COMException && (ex as System.Runtime.InteropServices.COMException).ErrorCode == -2147216616)
                            {
                                if (!_missingDefinitionLogged)
                                {
                                    _missingDefinitionLogged = true;
                                    Tracer.TraceInfo(string.Format("Cannot retrieve scheduled task data of the target. Exception Type: {0}; Error: {1} - Possible configuration issue. Task missing definition. Further instances will not be logged by the library until it is restarted.", ex.GetType(), ex.Message));
                                }
                            }
                            else
                            {
                                Tracer.TraceInfo(Tracer.Level.Level50, string.Format("Cannot retrieve scheduled task data of the target: {0}", ex));
                            }

                            // If the record could not even be built, the task is skipped rather
                            // than returning a null record.
                            if (record == null)
                                continue;
                            record.IsFailed = true;
                        }

                        // A record that failed partway is still returned, marked as failed, so the
                        // task stays visible.
                        yield return record;
                    }
                }
                finally
                {
                    // Runs when the caller stops enumerating early too, since disposing the
                    // iterator runs this finally block.
                    if (scheduledTasksList != null)
                    {
                        foreach (TaskInformation ti in scheduledTasksList)
                            ti.Dispose();
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns true when the remote scheduler interface is newer than the local one, which
        /// triggers the version warning. Any failure counts as false, so no warning is raised.
        /// </summary>
        private static bool CheckLibraryVersion(string serverName, TaskService ts)
        {
            try
            {
                Version ourVersion = TaskService.GetLocalVersion();
                Version remoteVersion = ts.GetVersion();
                // With a local minor version of 0 or 1 the remote version is not compared; the
                // platform version reported by Funcs decides instead, with 60 as the threshold.
                if (ourVersion.Minor <= 1)
                {
                    return Funcs.GetPlatformInfo(serverName, false).Version >= 60;
                }
                else
                {
                    return ourVersion < remoteVersion;
                }                              
            }
            catch
            {
                return false;
            }            
        }

        /// <summary>
        /// Throws only when nothing at all could be read; partial results are kept and the error is
        /// only traced.
        /// </summary>
        private static List<TaskInformation> GetTaskInformationList(string serverName, TaskService ts, bool isServiceAccount)
        {
            List<TaskInformation> list = new List<TaskInformation>();

            if (string.IsNullOrEmpty(serverName))
                return list;

            try
            {
                #region Get tasks from root folder

                GetTaskInformationList(ts, list, ts.RootFolder);

                #endregion
            }
            catch (Exception ex)
            {
                // If some tasks were already gathered, the failure is treated as partial and the
                // list is returned.
                if (list.Count > 0)
                {
                    // we have problems with sub-folders
                    Tracer.TraceInfo("Exception caught while retrieving the scheduled tasks of '" + serverName + "': " + ex);
                }
                else
                {
                    try
                    {
                        // When the default firewall rules fail the check, the original message is
                        // rethrown with the firewall warning added.
                        if (!FirewallRuleChecker.CheckDefaultScheduledTaskRules(serverName, isServiceAccount))
                            throw new Exception(ex.Message + "." + Environment.NewLine + Resources.FirewallRulesWarning);
                    }
                    catch (FirewallCheckException fex)
                    {
                        Tracer.TraceInfo("Unable to check firewall settings: " + fex.ToString());
                    }
                    // Rethrows the original exception when the firewall check passes or could not
                    // be run.
                    throw;
                }
            }

            return list;
        }

        /// <summary>
        /// Walks folders depth first. Each subfolder is disposed after use, and a failing subfolder
        /// is traced and skipped without stopping its siblings.
        /// </summary>
        private static void GetTaskInformationList(TaskService ts, List<TaskInformation> taskList_, TaskFolder taskFolder_)
        {
            #region Scheduled Tasks for RootFolder

            GetTaskInformationListForFolder(ts, taskList_, taskFolder_.Tasks, taskFolder_.Path);

            #endregion

            #region Scheduled Tasks for sub-folders

            foreach (TaskFolder i in taskFolder_.SubFolders)
            {
                using (i)
                {
                    try
                    {
                        GetTaskInformationList(ts, taskList_, i);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceInfo("Exception caught while retrieving the scheduled tasks of '" + taskFolder_.Name + "': " + ex);
                    }
                }
            }            

            #endregion

        }

        /// <summary>
        /// A task that fails to load is traced and skipped; a failure while enumerating the
        /// collection ends this folder only.
        /// </summary>
        private static void GetTaskInformationListForFolder(TaskService ts, List<TaskInformation> taskList_, TaskCollection tasks, string folderName)
        {
            try
            {
                if (tasks == null)
                    return;

                foreach (Task task in tasks)
                {
                    try
                    {
                        taskList_.Add(new TaskInformation(ts, task, folderName));
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceInfo("Exception caught while retrieving the scheduled tasks of '" + task.Name + "': " + ex);
                    }
                }                
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo("Exception caught while retrieving the scheduled tasks of '" + folderName + "': " + ex);
            }
        }

        #endregion
    }
}
