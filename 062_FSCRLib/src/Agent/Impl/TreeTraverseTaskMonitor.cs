/*
 * Matches incoming System ACL configs against those RecurrentTaskMonitor already tracks, by server
 * name and StorageId. UpdateTask adds an unknown config, or replaces a known one. It asks for
 * re-tuning when the last start is older than the TTL or when the audit parameters differ.
 * CreateTaskThread builds the harvester thread for a config with the temp dir and error listener
 * of its storage.
 */
using FSCRLib.Agent.Operations;
using FSCRLib.Agent.Version0;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using System;

namespace FSCRLib.Agent.Impl
{
    internal class TreeTraverseTaskMonitor
    {
        AgentStorageManager m_StorageManager;
        RecurrentTaskMonitor m_RecurrentTaskMonitor;

        public TreeTraverseTaskMonitor(RecurrentTaskMonitor rtm, AgentStorageManager storageManager)
        {
            m_RecurrentTaskMonitor = rtm;
            m_StorageManager = storageManager;
        }

        /// <summary>
        /// Returns the first tracked SystemAclTaskConfig with the same server name, ignoring case,
        /// and StorageId. foundConfig is null when there is none.
        /// </summary>
        internal bool TryFindTask(SystemAclTaskConfig config, out SystemAclTaskConfig foundConfig)
        {
            foundConfig = null;

            foreach (RecurrentTaskConfigBase rtConfig in m_RecurrentTaskMonitor.GetTasks())
            {
                SystemAclTaskConfig c = rtConfig as SystemAclTaskConfig;
                if (c == null)
                {
                    continue;
                }

                if (IsSameTask(c, config))
                {
                    foundConfig = c;
                    return true;
                }
            }

            return false;
        }

        internal void UpdateTask(SystemAclTaskConfig config)
        {
            SystemAclTaskConfig foundMonitoredConfig = null;

            Tracer.TraceFormatInfo("Trying to update SystemAclConfig for {0}\\{1}; StorageID = {2}; {3}",
                config.Activity.ServerName, config.Activity.ManagedObjectName, config.StorageId, config.ToString());

            // A config with no match is added as a new task and waits for the monitor loop to
            // start it.
            if (!TryFindTask(config, out foundMonitoredConfig))
            {
                Tracer.TraceFormatInfo("Task not found for {0} with StorageID = {1}; OnServer = {2}. Creating new.",
                    config.Activity.ManagedObjectName, config.StorageId, config.Activity.ServerName);

                m_RecurrentTaskMonitor.AddTask(config);
                return;
            }

            // Example: TtlMinutes 60 and a LastStart 90 min ago force tuning even with identical
            // parameters.
            bool shouldTune = (((DateTime.UtcNow - foundMonitoredConfig.LastStart).Duration()) > TimeSpan.FromMinutes(foundMonitoredConfig.TtlMinutes)) ||
                              !IsSameParameters(foundMonitoredConfig.Activity, config.Activity);

            Tracer.TraceFormatInfo("Task found for {0} with StorageID = {1}; OnServer = {2}. Updating. ShouldTune = {3}", config.Activity.ManagedObjectName, config.StorageId, config.Activity.ServerName, shouldTune);

            m_RecurrentTaskMonitor.UpdateTask(foundMonitoredConfig, config, shouldTune);
        }

        /// <summary>
        /// Returns an unstarted thread. The caller decides when to Start it.
        /// </summary>
        internal SystemAclNodeThread CreateTaskThread(SystemAclTaskConfig config)
        {
            return new SystemAclNodeThread(config,
                m_StorageManager.GetTempDir(config.StorageId),
                m_StorageManager.GetErrorListener(config.StorageId));
        }

        /// <summary>
        /// Two configs are the same task when their server names match, ignoring case, and their
        /// StorageIds are equal. Other fields play no part.
        /// </summary>
        private bool IsSameTask(SystemAclTaskConfig x, SystemAclTaskConfig y)
        {
            if (StringComparer.OrdinalIgnoreCase.Equals(x.Activity.ServerName, y.Activity.ServerName))
            {
                return x.StorageId == y.StorageId;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when determines impossibility to continue agent operations without audit tuning.
        /// </summary>
        private bool IsSameParameters(SystemAclTask x, SystemAclTask y)
        {
            // Putting both lists into one set keyed by path equality yields a count equal to each
            // list's count only when both hold the same paths. For example, {A,B} and {A,C} give
            // 3, not 2.
            HashSet20<string> spHash = new HashSet20<string>(new FSObjectPathEqualityComparer());
            spHash.Put(x.SpList);
            spHash.Put(y.SpList);

            if (x.SpList.Count != spHash.Count || y.SpList.Count != spHash.Count)
            {
                return false;
            }

            // The omit lines are compared the same way, as sets and ignoring case.
            HashSet20<string> omitHash = new HashSet20<string>(StringComparer.OrdinalIgnoreCase);
            omitHash.Put(x.OmitCollectLines);
            omitHash.Put(y.OmitCollectLines);

            if (x.OmitCollectLines.Count != omitHash.Count || y.OmitCollectLines.Count != omitHash.Count)
            {
                return false;
            }

            // Only the SDDL, the action and the user account are compared besides these two lists.
            // Changes to other task fields, such as the password or the speed limit, still replace
            // the config but do not force tuning.
            if (!StringComparer.OrdinalIgnoreCase.Equals(x.SddlAudit, y.SddlAudit))
            {
                return false;
            }

            if (x.Action != y.Action)
            {
                return false;
            }

            if (!StringComparer.OrdinalIgnoreCase.Equals(x.UserAccount, y.UserAccount))
            {
                return false;
            }

            return true;
        }
    }
}
