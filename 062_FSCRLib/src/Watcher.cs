/*
 * Runs a background thread that traces paged-memory and working-set figures about every four
 * minutes, but only while the process's virtual memory exceeds 50 MiB. CreateInstance hands out
 * one shared instance. ThreadRun starts the loop, which ends once IsStopRequested is set.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Threading;
using FSCRLib.Impl;

namespace FSCRLib
{
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class Watcher : ThreadWrapper
    {
        private Process process = Process.GetCurrentProcess();

        private DateTime beginDateTime;
        private static Watcher instance;

        private Watcher()
        {
            IsBackground = true;
        }

        public static Watcher CreateInstance()
        {
            if (instance == null)
            {
                instance = new Watcher();
            }
            return instance;
        }

        private void ThreadProc()
        {
            uint it = 0;
            int sleepTimeout = 1000;
            while (!IsStopRequested)
            {
                try
                {
                    // 240000 ms over a 1000 ms sleep means every 240th iteration, including the
                    // first one (it = 0).
                    if (it * sleepTimeout % 240000 == 0)
                    {
                        LogInfo();
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("PROCESS: {0}", ex);
                }

                Thread.Sleep(sleepTimeout);
                it++;
            }
        }

        private void LogInfo()
        {
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - beginDateTime.Ticks);
            // Refresh is needed because Process caches its counters. Sizes are then divided by
            // 1,000,000, so the traced MB are decimal, while the threshold is 52,428,800 bytes.
            process.Refresh();
            if (process.VirtualMemorySize64 > 50 * 1024 * 1024)
            {
                long pagedMemorySize = process.PagedMemorySize64 / 1000000;
                string txt = "PROCESS: [Page] " + process.PeakPagedMemorySize64 / 1000000
                           + "/" + pagedMemorySize + " MB [W/S] " + process.PeakWorkingSet64 / 1000000
                           + "/" + process.WorkingSet64 / 1000000;
                Tracer.TraceFormatInfo("{0}",txt);
            }
        }

        protected override void ThreadRun ()
        {
            ThreadProc();
        }
    }
}
