/*
 * Runs one default data collection through the host background task manager and turns the result
 * into a CollectorStatus. The wait can be ended early by a cancellation token, or by an optional
 * stop handle. The stop handle comes in through SetStopHandle and only takes effect if it is set
 * before GetStatus(bool) runs. The parameterless GetStatus schedules nothing; it only reads the
 * manager's current state.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.O365.Spa.Core.Workers;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Diagnostics;
using Ellavan.Spa.Common.Core.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Diagnostics;
using WaitHandle = System.Threading.WaitHandle;

sealed class DefaultCollectionTask : ICollectorStatusHolder
{
    /// <summary>
    /// Null until SetStopHandle is called; in that case GetStatus waits on the token alone and logs
    /// a warning.
    /// </summary>
    private WaitHandle m_abortEventHandle = null;
    private readonly IHostBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> m_productManager;
    readonly CancellationToken m_cancellationToken;


    public DefaultCollectionTask(
        IHostBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> productManager,
        CancellationToken cancellationToken)
    {
        m_productManager = productManager;
        m_cancellationToken = cancellationToken;
    }

    static readonly ILog s_log = LogManager.GetCurrentClassLogger();

    public WaitHandle GetStopHandle()
    {
        return m_abortEventHandle;
    }

    public void SetStopHandle(WaitHandle eventHandle)
    {
        m_abortEventHandle = eventHandle;
    }


    /// <exception cref="OperationCanceledException">Canceled.</exception>
    public CollectorStatus GetStatus(bool forceCollect)
    {
        // Order matters: the token handle is at list position 0 and the stop handle, when present,
        // at 1. The wait result counts the task as 0, so the checks below compare against each
        // position plus one.
        List<WaitHandle> cancellationEvents = new List<WaitHandle>();
        cancellationEvents.Add(m_cancellationToken.WaitHandle);

        ReferenceCountWrapper<Task> task = null;
        int tokenEventIndex = 0;
        int stopEventIndex = 1;
        try
        {
            if (GetStopHandle() != null)
                cancellationEvents.Add(GetStopHandle());
            else
                s_log.Warn("Cancellation from stop signal impossible: cancellation event not set");

            var cancellationSource = new CancellationTokenSource();
            task = m_productManager.ScheduleDefaultDataCollectionTask(
                TimeSpan.Zero,
                new ThrottleSnapshot(forceCollect, DateTime.UtcNow),
                cancellationSource.Token);

            var completedIndex = Task.WaitAny(task.Get(), cancellationEvents.ToArray());
            if (completedIndex == stopEventIndex + 1 || completedIndex == tokenEventIndex + 1)
            {
                s_log.Info($"{nameof(GetStatus)}: Canceled by shutdown signal");
                // Cancels only the scheduled run's own token source; the outer token is left to
                // its owner.
                cancellationSource.Cancel();

                // Only the stop-handle case waits for the run to finish, bounded by the outer
                // token; when the token itself fired, the exception is thrown at once.
                if (completedIndex == stopEventIndex + 1)
                {
                    // Auto abort is not completed yet, we have to wait it to free resources.
                    // NOTE: By design there is no additional timeout to be waited. 
                    Task.WaitAny(task.Get(), m_cancellationToken.WaitHandle);
                }

                // Forcibly stopping
                throw new OperationCanceledException();
            }

            // Completed normally
        }
        finally
        {
            // Releases this method's reference on the scheduled task on every path, including
            // cancellation.
            if (task != null)
                task.Release();
        }

        // Reached only when the task finished first; the status pairs the task's state with the
        // last collection result, not the current status that GetStatus() uses.
        var status = CollectorStatusBuilder.BuildCollectorStatus(m_productManager.GetDefaultDataCollectionTaskStatus(), m_productManager.LastDefaultDataCollectionResult);
        status.Time = DateTime.UtcNow;
        return status;
    }

    public CollectorStatus GetStatus()
    {
        var collectorStatus = CollectorStatusBuilder.BuildCollectorStatus(m_productManager.GetDefaultDataCollectionTaskStatus(), m_productManager.GetCurrentStatus());
        collectorStatus.Time = DateTime.UtcNow;
        return collectorStatus;
    }
}
