/*
 * Wraps a running shim process found by id together with a named cancellation event opened with
 * Synchronize rights only, which allows waiting on it but not setting it. WaitForCancel reports
 * whether either the process exited or the event was signalled, and Dispose releases both handles.
 */
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;

namespace SCMLib.DcsShim
{
    internal sealed class DcsShimProcess : IDisposable
    {
        private Process process;
        private EventWaitHandle cancelEvent;

        public DcsShimProcess(int processId, string cancellationEventName)
        {
            // Throws when no process has this id, so the wrapper cannot be created for a shim that
            // has already exited.
            process = Process.GetProcessById(processId);
            process.EnableRaisingEvents = true;
            cancelEvent = EventWaitHandle.OpenExisting(cancellationEventName, EventWaitHandleRights.Synchronize);
        }

        public int Id
        {
            get
            {
                return process.Id;
            }
        }

        /// <summary>
        /// The process is checked first, then the event with the same timeout, so a timeout of t
        /// can block for up to 2t; with 0 neither call blocks.
        /// </summary>
        public bool WaitForCancel(int timeout)
        {
            if (process.WaitForExit(timeout))
            {
                return true;
            }
            return cancelEvent.WaitOne(timeout);
        }

        public void Dispose()
        {
            if (process != null)
            {
                process.Dispose();
            }
            if (cancelEvent != null)
            {
                cancelEvent.Close();
            }
        }
    }
}
