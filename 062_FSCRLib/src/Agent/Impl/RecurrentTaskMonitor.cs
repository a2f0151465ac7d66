/*
 * Runs a background loop that keeps a set of recurring System ACL tasks on schedule. m_Tasks maps
 * each task config to its harvester thread, and the same config object carries the task's
 * timestamps. Every five seconds the loop stops runs that exceed their runtime limit, drops tasks
 * left without updates too long, and starts new runs when the interval has passed or the config
 * has changed. It then writes the task list back into the agent config. The paired
 * TreeTraverseTaskMonitor matches incoming configs to existing ones and builds the harvester
 * threads, calling back into AddTask and UpdateTask.
 */
using FSCRLib.Agent.Operations;
using FSCRLib.Agent.Version0;
using FSCRLib.Impl;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FSCRLib.Agent.Impl
{
    internal class RecurrentTaskMonitor : ThreadWrapper
    {
        /// <summary>
        /// Shares this monitor as a back-reference and does the SystemAcl-specific matching and
        /// thread creation.
        /// </summary>
        TreeTraverseTaskMonitor m_TreeTraverseTaskMonitor;
        internal TreeTraverseTaskMonitor TreeTraverseTaskMonitor => m_TreeTraverseTaskMonitor;

        /// <summary>
        /// Each key is a live config whose timestamps drive scheduling, and each value is the
        /// latest harvester created for it, replaced on each new run. Changes happen under
        /// lock(m_Tasks).
        /// </summary>
        Dictionary<RecurrentTaskConfigBase, ThreadWrapper> m_Tasks = new Dictionary<RecurrentTaskConfigBase, ThreadWrapper>();
        /// <summary>
        /// Grace period added on top of a task's TTL before a task that has stopped getting updates
        /// is dropped.
        /// </summary>
        readonly TimeSpan OTA_OUTDATED_TIMEOUT = TimeSpan.FromHours(24);

        internal RecurrentTaskMonitor()
        {
            m_TreeTraverseTaskMonitor = new TreeTraverseTaskMonitor(this, AgentConfigurator.StorageManager);
        }

        /// <summary>
        /// Returns the dictionary's live key view, not a copy. TryFindTask enumerates it under the
        /// caller's lock.
        /// </summary>
        internal ICollection<RecurrentTaskConfigBase> GetTasks()
        {
            return m_Tasks.Keys;
        }

        /// <summary>
        /// The harvester is created but not started. ThreadRun starts it once the interval has
        /// passed. Dictionary.Add throws if the key is already present.
        /// </summary>
        internal void AddTask(RecurrentTaskConfigBase config)
        {
            lock (m_Tasks)
            {
                m_Tasks.Add(config, CreateHarvester(config));
            }
        }

        /// <summary>
        /// Configs that are not SystemAclTaskConfig are skipped without notice.
        /// </summary>
        internal void UpdateTask(ICollection<RecurrentTaskConfigBase> configs)
        {
            foreach (RecurrentTaskConfigBase config in configs)
            {
                UpdateTask(config);
            }
        }

        internal void UpdateTask(RecurrentTaskConfigBase rtConfig)
        {
            SystemAclTaskConfig config = rtConfig as SystemAclTaskConfig;
            if (config != null)
            {
                m_TreeTraverseTaskMonitor.UpdateTask(config);
            }
        }

        /// <summary>
        /// Moves the harvester from the old key to the new one, so a running thread keeps running.
        /// The new config inherits the run timestamps, and LastUpdate is refreshed, which restarts
        /// the TTL countdown.
        /// </summary>
        internal void UpdateTask(RecurrentTaskConfigBase oldConfig, RecurrentTaskConfigBase newConfig, bool isTunningRequired)
        {
            lock (m_Tasks)
            {
                newConfig.LastStart = oldConfig.LastStart;
                newConfig.LastEnd = oldConfig.LastEnd;
                newConfig.LastComplete = oldConfig.LastComplete;
                newConfig.LastChange = oldConfig.LastChange;
                newConfig.LastUpdate = DateTime.UtcNow;

                m_Tasks.Add(newConfig, m_Tasks[oldConfig]);
                m_Tasks.Remove(oldConfig);

                // LastChange is now later than LastStart, so the next loop pass stops any running
                // harvester and starts a fresh one.
                if (isTunningRequired)
                {
                    newConfig.LastChange = newConfig.LastUpdate;
                }
            }
        }

        internal bool RemoveTask(RecurrentTaskConfigBase config, int msTimeout)
        {
            SystemAclTaskConfig systemAclConfig = config as SystemAclTaskConfig;
            if (systemAclConfig == null)
            {
                throw new ArgumentOutOfRangeException(nameof(config), config, config.GetType().ToString());
            }

            ThreadWrapper harvester;
            lock (m_Tasks)
            {
                SystemAclTaskConfig foundMonitoredConfig;
                // The lookup goes by server name and StorageId, because the passed instance need
                // not be the key. The lock is re-entrant, so TryFindTask's enumeration runs under
                // this same lock.
                if (!m_TreeTraverseTaskMonitor.TryFindTask(systemAclConfig, out foundMonitoredConfig) ||
                    !m_Tasks.TryGetValue(foundMonitoredConfig, out harvester))
                {
                    return true;
                }
                m_Tasks.Remove(foundMonitoredConfig);
            }

            // The entry is already out of the map, and Stop and Join happen outside the lock, so
            // the loop is not blocked for up to msTimeout.
            if (!harvester.IsAlive)
            {
                return true;
            }

            harvester.Stop();
            // Returns false when the thread is still alive after msTimeout milliseconds.
            return harvester.Join(msTimeout);
        }

        /// <summary>
        /// Replaces the whole RecurrentTaskList with the current keys and assigns the config back
        /// through the CurrentAgentConfig setter.
        /// </summary>
        void UpdateConfigurationStorage()
        {
            AgentConfig agentConfig = AgentConfigurator.Instance.CurrentAgentConfig;

            agentConfig.RecurrentTaskList.Clear();

            foreach (RecurrentTaskConfigBase config in m_Tasks.Keys)
            {
                agentConfig.RecurrentTaskList.Add(config);
            }

            AgentConfigurator.Instance.CurrentAgentConfig = agentConfig;
        }

        /// <summary>
        /// Only SystemAclTaskConfig has a harvester type. Any other config throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ThreadWrapper CreateHarvester(RecurrentTaskConfigBase config)
        {
            if (config is SystemAclTaskConfig)
            {
                SystemAclTaskConfig aclConfig = (SystemAclTaskConfig)config;
                return m_TreeTraverseTaskMonitor.CreateTaskThread(aclConfig);
            }
            throw new ArgumentOutOfRangeException(nameof(config), config, config.GetType().ToString());
        }

        protected override void ThreadRun()
        {
            try
            {
                while (!IsStopRequested)
                {
                    lock (m_Tasks)
                    {
                        // Iterates over a copy, because the body removes entries and replaces
                        // harvesters.
                        foreach (RecurrentTaskConfigBase config in new List<RecurrentTaskConfigBase>(m_Tasks.Keys))
                        {
                            // Duration() makes the value absolute, so a LastUpdate in the future
                            // still counts as elapsed time.
                            TimeSpan taskTime = DateTime.UtcNow - config.LastUpdate;
                            TimeSpan taskTimeFromLastAnyTouch = taskTime.Duration();
                            TimeSpan configTtl = TimeSpan.FromMinutes(config.TtlMinutes);
                            TimeSpan configRuntimeLimit = TimeSpan.FromMinutes(config.RuntimeLimitMinutes);
                            taskTime = DateTime.UtcNow - config.LastStart;
                            // A live run past RuntimeLimitMinutes since LastStart gets a stop
                            // request, 10 s to end, and then Abort.
                            if (taskTime.Duration() > configRuntimeLimit)
                            {
                                if (m_Tasks[config].IsAlive)
                                {
                                    Tracer.TraceFormatInfo("Task {0} runtime {1} configured runtime limit. Stopping Thread.", config, configRuntimeLimit);
                                    m_Tasks[config].Stop();
                                    if (!m_Tasks[config].Join(10000))
                                    {
                                        m_Tasks[config].Abort();
                                    }
                                }
                            }

                            // Example: with TtlMinutes 60, a task last updated 26 h ago exceeds 1
                            // h + 24 h. It is removed only if its thread is dead, so a live one
                            // stays until it ends.
                            if (taskTimeFromLastAnyTouch > configTtl + OTA_OUTDATED_TIMEOUT)
                            {
                                Tracer.TraceFormatInfo("Task {0} exceeded config TTL={1} + OTA outdated timeout, IsAlive={2}", config, configTtl + OTA_OUTDATED_TIMEOUT, m_Tasks[config].IsAlive);
                                if (!m_Tasks[config].IsAlive)
                                {
                                    m_Tasks.Remove(config);
                                }
                            }
                            else
                            {
                                // Handles a harvester that has finished or was never started.
                                if (!m_Tasks[config].IsAlive)
                                {
                                    // Closes an unfinished run record by stamping its end.
                                    if (config.LastEnd < config.LastStart)
                                    {
                                        config.LastEnd = DateTime.UtcNow;
                                    }

                                    if (config.LastComplete < config.LastEnd)
                                    {
                                        // A run counts as complete only when the thread ended by
                                        // itself, not through a stop request.
                                        if (m_Tasks[config].IsStopped && !m_Tasks[config].IsStopRequested)
                                        {
                                            config.LastComplete = config.LastEnd;
                                        }
                                    }

                                    taskTime = DateTime.UtcNow - config.LastStart;
                                    // Example: IntervalSeconds 3600 and LastStart 2 h ago start a
                                    // new run, but only while the last update is within the TTL.
                                    // Between TTL and TTL + 24 h, the task idles.
                                    if (taskTime.Duration().TotalSeconds > config.IntervalSeconds)
                                    {
                                        if (taskTimeFromLastAnyTouch < configTtl)
                                        {
                                            config.LastStart = DateTime.UtcNow;
                                            m_Tasks[config] = CreateHarvester(config);
                                            m_Tasks[config].Start();
                                        }
                                    }
                                }
                                else
                                {
                                    // While the harvester runs, LastEnd keeps moving to now.
                                    config.LastEnd = DateTime.UtcNow;
                                }

                                // A config change after the last start restarts the harvester at
                                // once, without waiting for the interval.
                                if (config.LastChange > config.LastStart)
                                {
                                    if (taskTimeFromLastAnyTouch < configTtl)
                                    {
                                        if (m_Tasks[config].IsAlive)
                                        {
                                            m_Tasks[config].Stop();
                                            if (!m_Tasks[config].Join(10000))
                                            {
                                                m_Tasks[config].Abort();
                                            }

                                            // LastEnd is stamped before the new LastStart, so
                                            // LastEnd < LastStart marks the new run as open.
                                            config.LastEnd = DateTime.UtcNow;
                                            m_Tasks[config] = CreateHarvester(config);
                                            config.LastStart = DateTime.UtcNow;
                                            m_Tasks[config].Start();
                                        }
                                        else
                                        {
                                            m_Tasks[config] = CreateHarvester(config);
                                            config.LastStart = DateTime.UtcNow;
                                            m_Tasks[config].Start();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Persists the timestamps after each pass.
                    UpdateConfigurationStorage();

                    // Join on the current thread with a timeout acts as a 5-second sleep. Stop
                    // requests are checked only between passes.
                    Thread.CurrentThread.Join(5 * 1000);
                }

                // On shutdown, live harvesters are asked to stop, while dead ones are marked
                // complete.
                foreach (RecurrentTaskConfigBase config in m_Tasks.Keys)
                {
                    if (m_Tasks[config].IsAlive)
                    {
                        m_Tasks[config].Stop();
                        config.LastEnd = DateTime.UtcNow;
                    }
                    else
                    {
                        config.LastEnd = DateTime.UtcNow;
                        config.LastComplete = config.LastEnd;
                    }
                }

                UpdateConfigurationStorage();

                // Waits up to 5 s for each harvester still alive.
                foreach (ThreadWrapper harvester in m_Tasks.Values)
                {
                    if (harvester.IsAlive)
                    {
                        harvester.Join(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and is only traced.
                Tracer.TraceFormatInfo("RecurrentTaskMonitor.ThreadRun(): {0}", ex);
            }
        }
    }
}
