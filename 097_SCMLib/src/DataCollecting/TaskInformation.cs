/*
 * Wraps one scheduled task and reports its properties as strings or string arrays for data
 * collection. Read failures become an empty string, false or an empty array instead of an
 * exception. Account identity is resolved in two steps: AccountSid reads the principal from the
 * task XML and, when it holds a name, looks up its SID on the service's target server; AccountName
 * then maps a SID back to a name. Both lookups use dictionaries passed in by the caller, so one
 * pair can be reused across many instances. Action paths, arguments and trigger text are read on
 * first access and kept in lists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml;
using EllaVan.Win32.TaskScheduler;
using SCMLib.TaskScheduler.Interop;
using SCMLib.Win32Api;

namespace SCMLib.DataCollecting
{
    internal class TaskInformation : IDisposable
    {
        private readonly TaskService service;
        private readonly Task task;

        /// <summary>
        /// An empty list means "not yet read", so a task that has no triggers, actions or arguments
        /// is queried again on every access.
        /// </summary>
        private List<string> triggers;
        private List<string> applicationName;
        private List<string> parameters;
        /// <summary>
        /// Set only once a SID has been found, so a failed lookup is tried again on the next call.
        /// </summary>
        private string accountSid;

        private readonly string folderName;

        public TaskInformation(TaskService service, Task task, string folderName)
        {
            triggers = new List<string>();
            applicationName = new List<string>();
            parameters = new List<string>();

            this.service = service;
            this.task = task;
            // This reassigns the parameter, not the field, and the parameter must not be null.
            // Backslashes at both ends are trimmed, then one is appended unless nothing is left:
            // "\Microsoft\Windows\" becomes "Microsoft\Windows\", and "\" becomes "".
            folderName = folderName.Trim('\\');
            this.folderName = !string.IsNullOrEmpty(folderName) ? folderName + @"\" : folderName;
        }

        public void Dispose()
        {
            // Only the wrapped task is disposed; the service passed in is left as it is.
            task.Dispose();
        }

        public string FolderName
        {
            get { return folderName; }
        }

        public string Name
        {
            get
            {
                try
                {
                    return task.Name;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public bool Enabled
        {
            get
            {
                try
                {
                    return task.Enabled;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public string NextRunTime
        {
            get
            {
                try
                {
                    // Formatted with the current culture, so the same time can produce different
                    // text on different machines; MostRecentRunTime behaves the same way.
                    return task.NextRunTime.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string WorkingDirectory
        {
            get
            {
                try
                {
                    return !string.IsNullOrEmpty(task.Path) ? task.Path : string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string AccountName(Dictionary<string, string> sidCache, Dictionary<string, string> accCache)
        {
            try
            {
                // UserId takes precedence over GroupId; with neither, accName starts as an empty
                // string.
                string accName = task.Definition.Principal.UserId ?? (task.Definition.Principal.GroupId ?? string.Empty);
                string accID;

                if (!string.IsNullOrEmpty(accName) && accName.Contains(@"\"))
                {
                    return accName;
                }

                accID = AccountSid(accCache);

                // Check, is really SID or not
                if (!Regex.IsMatch(accID, @"^S(-\d+){3,8}$"))
                {
                    // An empty or non-SID result fails the pattern, and the raw UserId or GroupId
                    // is returned, which may itself be empty.
                    return accName;
                }

                if (sidCache.TryGetValue(accID, out string cachedName))
                {
                    accName = cachedName;
                }
                else
                {
                    try
                    {
                        var objSid = new SecurityIdentifier(accID);
                        // The SID string is converted to its binary form because the lookup takes
                        // a byte array.
                        var sid = new byte[objSid.BinaryLength];
                        objSid.GetBinaryForm(sid, 0);
                        accName = Authorization.LookupAccountBySid(service.Service.TargetServer, sid);
                        // Only successful lookups are cached; after a failure accName keeps the
                        // UserId or GroupId value and the lookup is tried again next time.
                        sidCache[accID] = accName;
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return accName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the principal from the task's XML text rather than from the Definition object. The
        /// first non-empty result is kept in accountSid, so later calls skip both the parsing and
        /// the cache argument.
        /// </summary>
        public string AccountSid(Dictionary<string, string> cache)
        {
            if (!string.IsNullOrEmpty(accountSid))
                return accountSid;

            try
            {
                string taskSecurityDescriptor = task.XmlText;
                if (string.IsNullOrEmpty(taskSecurityDescriptor))
                    return string.Empty;

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(taskSecurityDescriptor);

                // Follows root element, then Principals, then the first Principal child; a missing
                // level gives an empty result.
                XmlElement element = xmlDocument.DocumentElement?["Principals"]?["Principal"];
                if (element == null)
                    return string.Empty;

                // UserId is preferred; Sid is read only when there is no UserId element.
                XmlElement sidOrUserIdElement = element["UserId"] ?? element["Sid"];
                if (sidOrUserIdElement == null)
                    return string.Empty;

                string userIdOrSid = sidOrUserIdElement.InnerText;
                if (string.IsNullOrEmpty(userIdOrSid))
                    return string.Empty;

                // The pattern is S followed by three to eight dash-and-digits groups, so
                // "S-1-5-18" matches and a bare name such as "Administrators" does not.
                if (Regex.IsMatch(userIdOrSid, @"^S(-\d+){3,8}$"))
                {
                    accountSid = userIdOrSid;
                    return accountSid;
                }

                string accName = userIdOrSid;

                // The cache is keyed by account name, so other instances given the same dictionary
                // reuse each lookup.
                if (cache.TryGetValue(accName, out string sid))
                {
                    accountSid = sid;
                    return accountSid;
                }

                // If the lookup or its conversion throws, the catch below returns an empty string
                // and nothing is cached.
                sid = Authorization.LookupSidByAccountName(service.Service.TargetServer, accName).ToString();

                cache[accName] = sid;

                accountSid = sid;

                return accountSid;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Collects the Arguments of each exec action, in action order, and disposes each action
        /// after reading it. Actions without arguments are skipped, while ApplicationName skips
        /// those without a path. Entries in the two arrays therefore need not line up by index.
        /// </summary>
        public string[] Parameters
        {
            get
            {
                // If reading fails partway, the arguments gathered so far stay in the list and are
                // returned on every later call.
                if (parameters.Count == 0)
                {
                    try
                    {
                        foreach (var action in task.Definition.Actions)
                        {
                            using (action)
                            {
                                if (!(action is ExecAction execAction)
                                    || string.IsNullOrEmpty(execAction.Arguments))
                                    continue;

                                parameters.Add(execAction.Arguments);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return parameters.ToArray();
            }
        }

        public string Status
        {
            get
            {
                try
                {
                    return task.State.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string Priority
        {
            get
            {
                try
                {
                    return task.Definition.Settings.Priority.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string MostRecentRunTime
        {
            get
            {
                try
                {
                    return task.LastRunTime.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string MaxRunTimeLimited
        {
            get
            {
                try
                {
                    return task.Definition.Settings.ExecutionTimeLimit.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string MaxRunTime
        {
            get
            {
                // MaxRunTimeLimited already returns an empty string on failure, so this yields the
                // same text; the task settings are read twice.
                return string.IsNullOrEmpty(MaxRunTimeLimited) ? string.Empty : MaxRunTimeLimited;
            }
        }

        public string IdleWaitMinutes
        {
            get
            {
                try
                {
                    return task.Definition.Settings.IdleSettings.IdleDuration.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string IdleWaitDeadlineMinutes
        {
            get
            {
                try
                {
                    return task.Definition.Settings.IdleSettings.WaitTimeout.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string Hidden
        {
            get
            {
                try
                {
                    return task.Definition.Settings.Hidden.ToString();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string Flags
        {
            get
            {
                // Always empty; nothing is read from the task.
                return string.Empty;
            }
        }

        public string Creator
        {
            get
            {
                try
                {
                    return task.Definition != null &&
                        !string.IsNullOrEmpty(task.Definition.RegistrationInfo.Author) ?
                        task.Definition.RegistrationInfo.Author : string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string Comment
        {
            get
            {
                try
                {
                    return task.Definition != null &&
                        !string.IsNullOrEmpty(task.Definition.RegistrationInfo.Description) ?
                        task.Definition.RegistrationInfo.Description : string.Empty;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string[] ApplicationName
        {
            get
            {
                if (applicationName.Count == 0)
                {
                    try
                    {
                        // Unlike Parameters and Triggers, a null Definition or Actions is checked
                        // here before the loop starts.
                        if (task.Definition?.Actions != null)
                        {
                            foreach (var action in task.Definition.Actions)
                            {
                                using (action)
                                {
                                    if (action is ExecAction execAction
                                        && !string.IsNullOrEmpty(execAction.Path))
                                        applicationName.Add(execAction.Path);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return applicationName.ToArray();
            }
        }

        public string[] Triggers
        {
            get
            {
                if (triggers.Count == 0)
                {
                    try
                    {
                        foreach (var trigger in task.Definition.Triggers)
                        {
                            // Null entries are skipped rather than ending the loop through the
                            // catch.
                            if (trigger == null)
                                continue;

                            using (trigger)
                            {
                                triggers.Add(trigger.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // This is the only reader that traces its failure; every other property
                        // swallows errors silently.
                        Tracer.TraceInfo(Tracer.Level.Level50, string.Format("Error occurred in the class TaskInformation in the method Triggers: {0}", e));
                    }
                }

                return triggers.ToArray();
            }
        }
    }
}
