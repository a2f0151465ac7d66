/*
 * Runs SIT task actions either inline or on a new background thread. Each run raises an
 * in-progress performance counter keyed by the action's method name, and its elapsed time is
 * passed to the optional usage statistics updater per container. On the inline path exceptions
 * reach the caller. The thread path catches them, traces cancellations, and traces and health-logs
 * other errors, so nothing escapes the thread. On both paths the counter is lowered and the
 * duration recorded in finally blocks, so this also happens when the action throws.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.WSA.Common;
using SCMLib.StateInTime.Library.Common.ContextTaskExecutor;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.UsageStatistics;

namespace SCMLib.StateInTime.Library.Common.SitTaskExecutor
{
    public class ContextTaskScheduler : IContextTaskScheduler<SitTaskContext>
    {
        private readonly ITraceLogger trace;
        private readonly IHealthLogger health;
        private readonly UsageStatisticUpdater statistics;

        public ContextTaskScheduler(ITraceLogger trace, IHealthLogger logger, UsageStatisticUpdater statistics = null)
        {
            if (trace == null)
                throw new ArgumentNullException(nameof(trace));
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            this.trace = trace;
            this.health = logger;
            this.statistics = statistics;
        }

        public void ScheduleInNewThread(Action action, SitTaskContext context)
        {
            // Across only builds the wrapping closure, and the trailing call runs it on the new
            // thread; as a background thread it does not keep the process alive.
            new Thread(
                () => this.Across(action, context)()
            )
            { IsBackground = true }.Start();
        }

        public void ScheduleInCurrentThread(Action action, SitTaskContext context)
        {
            // The name may be null when no known task name matches, and the counter calls still
            // receive it.
            var counterName = GetCounterName(action.Method.Name);
            var watch = new Stopwatch();

            try
            {
                PerformanceCounters.AdjustSitOperation(counterName, true);
                watch.Start();
                action();
            }
            finally
            {
                // If the counter adjustment throws before the watch starts, the elapsed time read
                // here is zero.
                this.AdjustOperationDuration(action.Method.Name, context.ContainerId, watch.Elapsed);
                watch.Reset();

                PerformanceCounters.AdjustSitOperation(counterName, false);
            }
        }

        /// <summary>
        /// Returns a closure instead of doing the work, so that all of the work, including the
        /// counters, runs on whichever thread invokes it.
        /// </summary>
        private Action Across(Action action, SitTaskContext context)
        {
            return () =>
            {
                var counterName = GetCounterName(action.Method.Name);
                var watch = new Stopwatch();

                try
                {
                    PerformanceCounters.AdjustSitOperation(counterName, true);
                    watch.Start();
                    action();
                }
                catch (OperationCanceledException)
                {
                    this.trace.TraceInformation("SIT task was canceled.");
                }
                catch (Exception ex)
                {
                    this.trace.TraceError($"SIT task error was thrown. Details: {ex}");
                    this.health.LogCommonError(ex.Message);
                }
                finally
                {
                    this.AdjustOperationDuration(action.Method.Name, context.ContainerId, watch.Elapsed);
                    watch.Reset();

                    PerformanceCounters.AdjustSitOperation(counterName, false);
                }
            };
        }

        private void AdjustOperationDuration(string name, string containerId, TimeSpan elapsed)
        {
            var taskName = GetCounterName(name);
            // Unmatched names are not reported, and without a statistics updater nothing is
            // recorded.
            if (taskName != null)
                this.statistics?.UpdateDurationCounter(containerId, taskName, elapsed);
        }

        private static string GetCounterName(string taskName)
        {
            // Checks run in this order and the first substring match wins; for example, a name
            // containing both CreateFiles and CreateSnapshot maps to ExceptState.
            if (taskName.Contains("Log_Error"))
                return "Log_Error";
            if (taskName.Contains("CreateFiles"))
                return PerformanceCounters.ExceptState;
            if (taskName.Contains("CreateSnapshot"))
                return PerformanceCounters.NewState;
            if (taskName.Contains("SerializeAndGetDifferences"))
                return PerformanceCounters.Now;

            return null;
        }
    }
}
