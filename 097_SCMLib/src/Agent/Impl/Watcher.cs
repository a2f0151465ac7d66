using System;
using System.Diagnostics;

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// Traces the agent process's memory about every four minutes while it runs above 50 MiB of
    /// virtual memory.
    /// </summary>
    public class Watcher : ThreadWrapper
    {
        private static readonly TimeSpan LogPeriod = TimeSpan.FromMinutes(4);
        private readonly Process process = Process.GetCurrentProcess();

        protected override void ThreadImpl()
        {
            while (!IsStopRequested)
            {
                try
                {
                    process.Refresh();
                    if (process.VirtualMemorySize64 > 50 * 1024 * 1024)
                        Tracer.TraceFormatInfo("PROCESS: [Page] {0}/{1} MB [W/S] {2}/{3}",
                            process.PeakPagedMemorySize64 / 1000000, process.PagedMemorySize64 / 1000000,
                            process.PeakWorkingSet64 / 1000000, process.WorkingSet64 / 1000000);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("PROCESS: {0}", ex);
                }
                System.Threading.Thread.CurrentThread.Join(LogPeriod);
            }
        }
    }
}
