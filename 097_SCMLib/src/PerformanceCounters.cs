using System;
using System.Diagnostics;

namespace SCMLib
{
    /// <summary>
    /// The service's performance counters (Windows): operations under way and the sizes of the server
    /// queues. A counter the system does not have (its category not installed) is left alone.
    /// </summary>
    internal static class PerformanceCounters
    {
        private const string CategoryName = "Ellavan Server Collector";

        // Names of the state-in-time snapshot counters (files made, snapshot taken, differences
        // found). Their texts were not shipped, so each holds its own name.
        public const string ExceptState = "ExceptState";
        public const string NewState = "NewState";
        public const string Now = "Now";

        internal enum QueueState
        {
            Total,
            Waiting,
            WaitingDiscovery,
            DiscoveryActive,
            Processing,
            ProcessingActive
        }

        public static void AdjustCollectingOperations(string counterName, bool started)
        {
            Adjust("Collecting " + counterName, started ? 1 : -1);
        }

        public static void AdjustSitOperation(string counterName, bool started)
        {
            Adjust("State in time " + counterName, started ? 1 : -1);
        }

        public static void AdjustEnqueuedHttpRequestCounter(bool enqueued)
        {
            Adjust("Enqueued HTTP requests", enqueued ? 1 : -1);
        }

        public static void SetServerQueueCounter(string queueName, QueueState state, long value)
        {
            Update(queueName + " " + state, counter => counter.RawValue = value);
        }

        private static void Adjust(string counterName, long delta)
        {
            Update(counterName, counter => counter.IncrementBy(delta));
        }

        private static void Update(string counterName, Action<PerformanceCounter> action)
        {
            try
            {
                if (!PerformanceCounterCategory.Exists(CategoryName) || !PerformanceCounterCategory.CounterExists(counterName, CategoryName))
                    return;
                using (var counter = new PerformanceCounter(CategoryName, counterName, false))
                    action(counter);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Performance counter {0} not updated: {1}", counterName, ex.Message);
            }
        }
    }
}
