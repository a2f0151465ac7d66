using System;
using System.Collections.Generic;
using System.IO;

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// Watches the free space of the agent's repository drive: below the configured limit the
    /// agent goes to low disk space mode (constrained logging), above it back to default mode.
    /// </summary>
    public class DiskSpaceWatcher : ThreadWrapper
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromMinutes(1);
        private readonly AgentConfigurator configurator;

        public DiskSpaceWatcher(AgentConfigurator configurator)
        {
            this.configurator = configurator;
        }

        protected override void ThreadImpl()
        {
            while (!IsStopRequested)
            {
                try
                {
                    Check();
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Disc space check failed: {0}", ex);
                }
                System.Threading.Thread.CurrentThread.Join(CheckPeriod);
            }
        }

        private void Check()
        {
            var config = configurator.CurrentAgentConfig;
            var root = Path.GetPathRoot(Path.GetFullPath(AgentConfigurator.AgentLocalRepository));
            long freeMb = new DriveInfo(root).AvailableFreeSpace / (1024 * 1024);
            bool low = config.FreeSpaceLowLimitMB > 0 && freeMb < config.FreeSpaceLowLimitMB;
            if (low == config.LowDiskSpaceMode)
                return;
            config.LowDiskSpaceMode = low;
            configurator.CurrentAgentConfig = config;
            if (low)
            {
                AgentConfigurator.SetLoggerToConstrainedMode();
                Tracer.TraceFormatInfo("Free space is less then {0} MB. Agent is about to execute in constrained mode.", config.FreeSpaceLowLimitMB);
            }
            else
            {
                AgentConfigurator.SetLoggerToDefaultMode();
                Tracer.TraceFormatInfo("Free space is {0} MB again. Agent leaves constrained mode.", freeMb);
            }
        }
    }
}
