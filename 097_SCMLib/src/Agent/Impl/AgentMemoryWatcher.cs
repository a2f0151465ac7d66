using System;
using System.Collections.Generic;
using System.Diagnostics;
using SCMLib.Agent.Http.Impl;

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// Watches the agent's workers and its memory under the watchdog policy the host sends; a
    /// worker that ended without being asked to stop is traced with the process's memory.
    /// </summary>
    internal class AgentMemoryWatcher : ThreadWrapper
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromMinutes(1);
        private static string policy;
        private readonly ThreadWrapper[] workers;
        private readonly HttpUploaderManager uploaderManager;

        public AgentMemoryWatcher(TaskMonitor taskMonitor, HttpUploaderManager uploaderManager, SitUploader sitUploader, NamedPipe.Impl.MessageHandler namedPipeHandler)
        {
            this.workers = new ThreadWrapper[] { taskMonitor, sitUploader, namedPipeHandler };
            this.uploaderManager = uploaderManager;
        }

        /// <summary>The watchdog policy in force, as the host's plan config states it.</summary>
        public static string Policy => policy;

        public static void ChangePolicy(string watchdogPolicy)
        {
            if (policy != watchdogPolicy)
                Tracer.TraceFormatInfo("Agent watchdog policy: {0}", watchdogPolicy);
            policy = watchdogPolicy;
        }

        protected override void ThreadImpl()
        {
            var process = Process.GetCurrentProcess();
            while (!IsStopRequested)
            {
                foreach (var worker in workers)
                    if (worker != null && worker.IsStopped && !worker.IsStopRequested)
                    {
                        process.Refresh();
                        Tracer.TraceFormatInfo("Agent worker {0} has ended (working set {1} MB, policy {2})",
                            worker.GetType().Name, process.WorkingSet64 / 1000000, policy);
                    }
                System.Threading.Thread.CurrentThread.Join(CheckPeriod);
            }
        }
    }
}
