using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

namespace SCMLib
{
    /// <summary>
    /// Watches a server's Win32_ProcessStopTrace events and keeps the exit code of each stopped
    /// process (by id and name) until it is taken with GetNewEvents.
    /// </summary>
    internal class ProcessStopGrabber
    {
        private readonly ManagementEventWatcher watcher;
        private readonly ManualResetEvent subscribed = new ManualResetEvent(false);
        private readonly object sync = new object();
        private Dictionary<ProcessIdKey, int> events = new Dictionary<ProcessIdKey, int>();

        public ProcessStopGrabber(ManagementScope scope)
        {
            watcher = new ManagementEventWatcher(scope, new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace"));
            watcher.EventArrived += OnEventArrived;
        }

        /// <summary>
        /// Subscribes on a worker thread; WaitForSubscription returns once the subscription is made
        /// (or has failed).
        /// </summary>
        public void Start()
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    watcher.Start();
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("ProcessStopGrabber: subscription failed: {0}", ex);
                }
                finally
                {
                    subscribed.Set();
                }
            });
        }

        public void WaitForSubscription()
        {
            subscribed.WaitOne();
        }

        public void Stop()
        {
            watcher.Stop();
        }

        /// <summary>
        /// The processes stopped since the last call, with their exit codes.
        /// </summary>
        public Dictionary<ProcessIdKey, int> GetNewEvents()
        {
            lock (sync)
            {
                var result = events;
                events = new Dictionary<ProcessIdKey, int>();
                return result;
            }
        }

        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            var data = e.NewEvent;
            var key = new ProcessIdKey(Convert.ToUInt32(data["ProcessID"]), Convert.ToString(data["ProcessName"]));
            lock (sync)
                events[key] = Convert.ToInt32(data["ExitStatus"]);
        }
    }
}
