/*
 * Runs the agent's whole lifetime on its own thread. Startup loads and saves the config, sets up
 * tracing, starts the watcher and clears the local message and operation data folders. It then
 * recreates the folders, sets the backup privilege and the process environment, and starts the
 * recurrent task monitor and the message handler. After that it polls the stop flag, and once a
 * stop is requested it stops and joins the handler, the monitor and the watcher in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using FSCRLib.Agent.Version0;
using FSCRLib.Impl;
using FSCRLib.UFunctions;
using FSCRLib.VolumeManagement;

namespace FSCRLib.Agent.Impl
{
    public class AgentMainThread : ThreadWrapper
    {
        /// <summary>
        /// Created with the thread object, started only in ThreadRun and joined there during
        /// shutdown.
        /// </summary>
        private MessageHandler messageHandler = new MessageHandler();

        public AgentMainThread()
        {
        }

        protected override void ThreadRun()
        {
            // Must run first, because Tracer.Init and the recurrent task monitor read
            // CurrentAgentConfig.
            InitAgentConfig();
            AgentConfigurator configurator = AgentConfigurator.Instance;

            Tracer.Init(configurator.CurrentAgentConfig.TraceLevel, Tracer.AccessErrorLimit);

            // SEM_FAILCRITICALERRORS makes Windows return errors to this process for critical
            // failures, such as a drive that is not ready, instead of showing a system dialog.
            VolumeManagement.VolumeManagement.SetErrorMode(VolumeManagement.VolumeManagement.ErrorModes.SEM_FAILCRITICALERRORS);

            Tracer.TraceFormatInfo("Ellavan Auditor Integration API started.");

            Watcher watcher = Watcher.CreateInstance();

            // Starts the shared watcher only if it is not already running, so a second start of
            // this thread does not start it twice.
            if (!watcher.IsAlive)
            {
                watcher.Start();

                Tracer.TraceFormatInfo("Watcher started.");
            }

            // The message folder is deleted here and recreated by CreateDirectories below, so this
            // call must come before it.
            CreateAgentLocalFiles();

            Trace.TraceInformation("Ellavan Auditor Integration API loaded");

            try
            {
                CreateDirectories();
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("CreateDirectories is failed. [{0}]", e);

                // A folder that cannot be created ends the thread here, so the monitor and the
                // message handler are never started.
                return;
            }

            try
            {
                // If enabling the privilege throws, SetSystemEnvironment is skipped, but startup
                // goes on.
                PrivilegeCounter.GetInstance().SetPrivileges("SeBackupPrivilege", true);

                SetSystemEnvironment();
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("SetSystemEnvironment failed. [{0}]", e);
            }

            try
            {
                Tracer.TraceFormatInfo("Update recurrent task monitor.");

                // The task list from the loaded config is handed over before Start, so the monitor
                // begins with the current tasks.
                configurator.RecurrentTaskMonitor.UpdateTask(configurator.CurrentAgentConfig.RecurrentTaskList);

                AgentConfigurator.Instance.RecurrentTaskMonitor.Start();

                Tracer.TraceFormatInfo("Init RecurrentTaskMonitor.");
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("RecurrentTaskMonitor init failed. [{0}]", e);
            }

            Tracer.TraceFormatInfo("Starting MessageHandler.");

            this.messageHandler.Start();

            Tracer.TraceFormatInfo("MessageHandler mainloop.");

            // Stop requests are noticed within about three seconds, the length of each sleep.
            while (!IsStopRequested)
            {
                System.Threading.Thread.Sleep(3 * 1000);
            }

            Tracer.TraceFormatInfo("Stopping MessageHandler.");

            this.messageHandler.Stop();
            // Join waits for the handler thread to end before the monitor is stopped, so shutdown
            // runs in reverse order of startup.
            this.messageHandler.Join();

            Tracer.TraceFormatInfo("MessageHandler stopped.");

            Tracer.TraceFormatInfo("Stopping RecurrentTaskMonitor.");

            AgentConfigurator.Instance.RecurrentTaskMonitor.Stop();
            AgentConfigurator.Instance.RecurrentTaskMonitor.Join();

            Tracer.TraceFormatInfo("RecurrentTaskMonitor stopped.");

            Tracer.TraceFormatInfo("Stopping Watcher.");

            if (watcher.IsAlive)
            {
                watcher.Stop();

                Tracer.TraceFormatInfo("Watcher stopped.");
            }

            // Joined even when it was no longer alive.
            watcher.Join();

            Tracer.TraceFormatInfo("Service stopped.");
        }

        /// <summary>
        /// Creates only the folders that are missing. Any exception from Funcs.CreateDirectory
        /// reaches ThreadRun, which then ends the thread.
        /// </summary>
        private static void CreateDirectories()
        {
            if (!Directory.Exists(AgentConfigurator.AgentLocalSharePath))
            {
                Funcs.CreateDirectory(AgentConfigurator.AgentLocalSharePath);
            }

            if (!Directory.Exists(AgentConfigurator.AgentLocalMessagesDirectory))
            {
                Funcs.CreateDirectory(AgentConfigurator.AgentLocalMessagesDirectory);
            }

            if (!Directory.Exists(AgentConfigurator.AgentLocalRepository))
            {
                Funcs.CreateDirectory(AgentConfigurator.AgentLocalRepository);
            }
        }

        /// <summary>
        /// The variables are set at process scope, so only this process and the child processes it
        /// starts afterwards see them.
        /// </summary>
        private static void SetSystemEnvironment()
        {
            Environment.SetEnvironmentVariable(FCConsts.FCSHAREENV, AgentConfigurator.AgentLocalSharePath, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(FCConsts.FCARCHIVEENV, AgentConfigurator.AgentLocalRepository, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable(FCConsts.FCCOMMONTRACINGFOLDERENV, AgentConfigurator.AgentTracingFolder, EnvironmentVariableTarget.Process);

            AclUpdater.Update();
        }

        /// <summary>
        /// Deletes the message folder and the operation data folder with all their contents. Each
        /// deletion has its own try block, so a failure is traced and does not stop the other
        /// deletion or startup.
        /// </summary>
        private static void CreateAgentLocalFiles()
        {
            try
            {
                if (Directory.Exists(AgentConfigurator.AgentLocalMessagesDirectory))
                {
                    Directory.Delete(AgentConfigurator.AgentLocalMessagesDirectory, true);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Unable to delete directory {0}, due to error {1}", AgentConfigurator.AgentLocalMessagesDirectory, e);
            }

            try
            {
                if (Directory.Exists(AgentConfigurator.OperationDataPath))
                {
                    Directory.Delete(AgentConfigurator.OperationDataPath, true);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Unable to delete directory {0}, due to error {1}", AgentConfigurator.OperationDataPath, e);
            }
        }

        /// <summary>
        /// Uses the config loaded from AgentConfigPath, or DefaultAgentConfig when the loader
        /// returns null. SaveAgentConfig is called in both cases.
        /// </summary>
        private static void InitAgentConfig()
        {
            AgentConfigurator configurator = AgentConfigurator.Instance;

            AgentConfig agentConfig = AgentConfigurator.LoadAgentConfig(AgentConfigurator.AgentConfigPath);

            if (agentConfig != null)
            {
                configurator.CurrentAgentConfig = agentConfig;
            }
            else
            {
                configurator.CurrentAgentConfig = AgentConfigurator.DefaultAgentConfig;
            }

            configurator.SaveAgentConfig();
        }
    }
}
