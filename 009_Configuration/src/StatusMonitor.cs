/*
 * Periodically turns the status calculator's result into per-container task states and saves them
 * through CollectorStateStorage. Start2 launches a background thread that writes at once and then
 * about once a minute. The thread checks the running flag every second, so it ends within about a
 * second of Stop, and Stop itself writes one final state on the calling thread. One lock guards
 * both the storage map and the writes, and calculation failures are only traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Status.Calculator;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.StateProvider;
using Ellavan.SQLA.Helper.CS.Configuration;
using Helpers = Ellavan.SQLA.Helper.CS.Helpers;
using Logger = Ellavan.Common.Logger.Client.Logger;

/// <summary>
/// Class is responsible for collecting Status Objects and Writing them to file
/// </summary>
internal sealed class StatusMonitor : IDisposable
{
    /// <summary>
    /// Both values are milliseconds: one write every 60,000 ms, checked in 1,000 ms steps, which
    /// means a write every 60 polls.
    /// </summary>
    private readonly int IntervalInMilliseconds = 1000 * 60;
    private readonly int PollingInterval = 1000;
    
    private readonly object lockObj = new object();
    private readonly IStatusCalculator statusCalculator;
    private readonly IDictionary<string, CollectorStateStorage> stateStorages = new Dictionary<string, CollectorStateStorage>();

    /// <summary>
    /// Volatile, so the loop thread sees Stop clearing the flag instead of a cached old value.
    /// </summary>
    private volatile bool isRunning;

    public StatusMonitor(IStatusCalculator statusCalculator)
    {
        this.statusCalculator = statusCalculator;
    }

    public void Dispose()
    {

    }

    public void Start2()
    {
        if (isRunning)
            return;

        isRunning = true;

        var thread = new Thread(Loop)
        {
            IsBackground = true,
            Name = "Status monitor"
        };
        thread.Start();
    }

    public void Stop()
    {
        if (!isRunning)
            return;

        isRunning = false;

        // write current state
        WriteCurrentState();
    }

    private void Loop()
    {
        // Starting at the full interval makes the first pass write at once. After that the counter
        // is reset to 0 and grows by 1,000 per sleep, so it reaches 60,000 after 60 sleeps.
        var currentIntervalInMilliseconds = IntervalInMilliseconds; // take first calculation immediately

        while (isRunning)
        {
            if (currentIntervalInMilliseconds >= IntervalInMilliseconds)
            {
                currentIntervalInMilliseconds = 0;
                WriteCurrentState();
            }

            Thread.Sleep(PollingInterval);
            currentIntervalInMilliseconds += PollingInterval;
        }
    }

    private void WriteCurrentState()
    {
        // calculate current status
        StatusState newState = null;

        try
        {
            newState = this.statusCalculator.CalculateCurrentStatus();

            // Monitor locks are reentrant, so GetStateStorage can take this lock again from inside
            // WriteState. The lock keeps the loop thread and Stop from writing at the same time.
            lock (this.lockObj)
            {
                WriteState(newState);

                Logger.Debug($"Written current state:{Environment.NewLine}{PrintState(newState)}");
            }
        }
        catch(Exception ex)
        {
            Trace.TraceError($"Failed calculate current status with exception: {ex}");
        }
    }

    private void WriteState(StatusState diff)
    {
        // For each container, only that container's items whose mapped state is not Normal become
        // targets, so a healthy container is saved with an empty target list.
        foreach (var container in diff.ContainersStatusesLevels)
        {
            var containerId = container.Key.Id;
            // Mapping the container's level against Information never raises it, so the task state
            // reflects the container level alone.
            var containerStatus = new TaskState
            {
                TaskId = "A0DE2A90-E822-4FB6-8F29-74EC3ECB9DBE",
                State = MapState(container.Value, StatusLevel.Information)
            };

            foreach (var item in diff.ItemsStatusesLevels)
            {
                if (item.Key.Container.Id != containerId)
                    continue;

                // The container's level is combined into each item, so an Error container marks
                // every one of its items Critical, even an item that is only Information.
                var status = MapState(container.Value, item.Value);
                if (status == State.Normal)
                    continue;

                var targetStatus = new TargetState
                {
                    Name = item.Key.Name,
                    State = status
                };

                containerStatus.Targets.Add(targetStatus);
            }

            // Storages are keyed by the string form of the container Id. Each key's storage is
            // created on first use and then reused.
            var stateStorage = this.GetStateStorage(containerId.ToString());
            stateStorage.UpdateState("A0DE2A90-E822-4FB6-8F29-74EC3ECB9DBE", containerStatus);
            Logger.Debug($"Updated file for following container: {containerId} with\n{PrintState(containerStatus)}");
        }
    }

    private CollectorStateStorage GetStateStorage(string containerId)
    {
        lock (this.lockObj)
        {
            if (!this.stateStorages.ContainsKey(containerId))
            {
                var path = Helpers.ConfigurationHelper.GetCommonPath(ShortTermArchive.GetShortTermArchiveSettings(), containerId);
                var newStateStorage = new CollectorStateStorage(path, containerId);
                this.stateStorages.Add(containerId, newStateStorage);
            }

            return this.stateStorages[containerId];
        }
    }

    private State MapState(StatusLevel containerStatusLevel, StatusLevel itemStatusLevel)
    {
        // Error on either side wins over Warning. For example, a Warning container with an Error
        // item gives Critical, and an Information container with a Warning item gives Warning.
        var status = containerStatusLevel;
        if (status == StatusLevel.Error || itemStatusLevel == StatusLevel.Error)
            return State.Critical;

        if (status == StatusLevel.Warning || itemStatusLevel == StatusLevel.Warning)
            return State.Warning;

        return State.Normal;
    }

    private string PrintState(StatusState state)
    {
        if (state == null)
            return "No state";

        var sb = new StringBuilder("Status state");
        sb.AppendLine();

        foreach (var container in state.ContainersStatusesLevels)
        {
            sb.AppendLine($"container: {container.Key.Id}:{container.Value}");
        }

        foreach (var item in state.ItemsStatusesLevels)
        {
            sb.AppendLine($"item: {item.Key.Container.Id} - {item.Key.Name}:{item.Value}");
        }

        return sb.ToString();
    }

    private string PrintState(TaskState state)
    {
        if (state == null)
            return "Task state is empty";

        var sb = new StringBuilder("Task state: ");
        sb.AppendLine();

        sb.AppendLine($"task: {state.TaskId}:{state.State}");

        foreach (var target in state.Targets)
        {
            sb.AppendLine($"target: {target.Name}:{target.State}");
        }

        return sb.ToString();
    }
}
