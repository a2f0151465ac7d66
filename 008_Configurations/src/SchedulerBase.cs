/*
 * Watches the configuration server for daily-task node changes on one node name and runs
 * collection or status-calculation work in response, saving the resulting collector status back to
 * the server. ConfigSubscriptionMonitor's Start registers a subscription whose callback reads the
 * first daily-task modification and either schedules RunTaskImpl on a timer scheduler or runs the
 * status calculation inline. Stop cancels the shared token source, removes the subscription under
 * a lock and waits for scheduled tasks. CollectorStatusWaiter is a separate status holder: it
 * starts a subscription-based status request and blocks until it completes or an optional external
 * handle is signaled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Data;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using CancellationTokenSource = Ellavan.Spa.Common.CancellationTokenSource;

internal sealed partial class ConfigSubscriptionMonitor : IDisposable
{
    public ConfigSubscriptionMonitor(
        string sdsName,
        IConfigServer configServer,
        IConfigSubscriptionsMgr configSubscriptionsMgr,
        IHostBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> hostTaskManager,
        IHealthDataProvider healthDataProvider,
        ICreationPolicy<ITimerTaskScheduler> timerTaskSchedulerFactory)
    {
        // No subscription exists yet, so IsStutteringMode reports false and the first Start call
        // proceeds.
        this.configServer = configServer;
        this.configSubscriptionsMgr = configSubscriptionsMgr;
        this.subs = null;
        this.sdsName = sdsName;
        this.hostTaskManager = hostTaskManager;
        this.healthDataProvider = healthDataProvider;
        // The scheduler is created once per monitor; Stop drains it through WaitForTasks.
        this.timerTaskScheduler = timerTaskSchedulerFactory.Create();
        // Defaults to not running, so Start will not act on a pending remote daily task until
        // SetRunning(true) is called first.
        this.SetRunning(false);
    }

    public void Start()
    {
        // A non-null subscription means Start already ran and Stop has not cleared it, so a second
        // Start is a no-op.
        if(this.IsStutteringMode())
            return;

        // A new source per Start lets a later Start run after Stop has cancelled and disposed the
        // previous one.
        cancellationTokenSource = new CancellationTokenSource();

        this.stutteringModeLock.ExecuteWithLock(() => this.subs = this.RegisterForStutteringModeEvent());
        this.subs.Start();

        // Catch-up path: a remote daily task already recorded in the server when the monitor
        // starts is run now instead of waiting for the next modification.
        if (this.IsRunning())
        {
            var taskSchedule = this.GetSchedule();

            if ((taskSchedule != null) && (taskSchedule.IsRemoteDailyTask))
            {
                log.Info(ResourceStringDecoder.GetString(2078696885));
                this.RunTask(taskSchedule.StopEventName, taskSchedule.IsForced, cancellationTokenSource.Token);
            }
        }
    }

    public void Stop(TimeSpan timeout)
    {
        // Cancelling first lets a running RunTaskImpl stop, and RunTaskImpl saves a cancelled
        // status when its task reports OperationCanceledException, before the wait below.
        cancellationTokenSource?.Cancel();

        using (new AutoLock(stutteringModeLock))
        {
            if (this.subs != null)
            {
                this.UnregisterFromStutteringModeEvent(this.subs);
                this.subs = null;
            }
        }

        // Blocks at most timeout; Dispose passes TimeSpan.Zero, so it does not wait.
        this.WaitForTasks(timeout);
        // The source is disposed only after tasks have been waited for, since they hold its token.
        cancellationTokenSource?.Dispose();
        cancellationTokenSource = null;
    }

    public bool IsRunning()
    {
        return this.isCollectorRun;
    }

    public void SetRunning(bool isCollectorRun)
    {
        this.isCollectorRun = isCollectorRun;
    }

    private void WaitForTasks(TimeSpan timeout)
    {
        // Tasks the scheduler still holds are removed from the tracking collection before the
        // remaining ones are cleaned up with the timeout.
        using(var tasks = WrappersHelper.Create(timerTaskScheduler.ExtractScheduledTasks()))
        {
            log.Debug(ResourceStringDecoder.GetString(2078696953));
            ConfigSubscriptionMonitor.CleanupTasks(this.schedulerTasksCollection, tasks.Get(), timeout);
        }
    }

    public void Dispose()
    {
        this.Stop(TimeSpan.Zero);
    }

    private DefaultDataCollectionTaskSchedulerData GetSchedule()
    {
        log.Info(ResourceStringDecoder.GetString(2078696913));
        // Returns the schedule only when its status state passes IsExpectedNodeName; a missing
        // schedule, missing status or other state gives null, which Start treats as nothing to
        // run.
        var task = CollectorNodes.LoadTaskSchedulerData(this.sdsName, this.configServer, false);
        if (task?.Status != null &&
            CollectorNodes.IsExpectedNodeName(task.Status.State))
            return task;

        return null;
    }

    private void HandleStutteringModeEvent(
        IEnumerable<ISubscribeModification> modifications,
        CancellationToken cancellationToken)
    {
        try
        {
            var currSds = CollectorNodes.BuildNodePath(this.sdsName);
            if (!this.IsStutteringMode())
            {
                log.InfoFormat(CultureInfo.InvariantCulture, ResourceStringDecoder.GetString(2078696749), currSds);
            }

            log.DebugFormat(CultureInfo.InvariantCulture, ResourceStringDecoder.GetString(2078696796), currSds);

            // Only the first daily-task modification in the batch is handled; other modified nodes
            // are ignored.
            var dailyTaskMod = modifications.FirstOrDefault(m => CollectorNodes.IsDailyTaskNode(m.ModifiedData.Name));
            if (dailyTaskMod == null)
            {
                return;
            }

            var state = dailyTaskMod.ModifiedData.GetAttributeString(DailyTaskNode.State);
            var stopEventName = dailyTaskMod.ModifiedData.GetAttributeString(DailyTaskNode.StopEventName);
            var isRemoteDailyTask = dailyTaskMod.ModifiedData.GetAttributeBool(DailyTaskNode.IsRemoteDailyTask);
            var isCalculateStatusTask = dailyTaskMod.ModifiedData.GetAttributeBool(DailyTaskNode.IsCalculateStatusTask);
            var isForced = dailyTaskMod.ModifiedData.GetAttributeBool(DailyTaskNode.IsForced);
            // The remote daily task flag is checked first, so a node with both flags set is
            // treated as a remote daily task.
            if (isRemoteDailyTask)
            {
                if (CollectorNodes.IsExpectedNodeName(state))
                {
                    // Runs on the timer scheduler; the calculate-status branch below runs
                    // synchronously on the callback thread.
                    this.RunTask(stopEventName, isForced, cancellationToken);
                }
                else
                {
                    // A null state is logged with a fallback string instead of null.
                    log.DebugFormat(CultureInfo.InvariantCulture, ResourceStringDecoder.GetString(2078696633), currSds, state ?? ResourceStringDecoder.GetString(2078695878));
                }
            }
            else if(isCalculateStatusTask)
            {
                this.RunCalculateStatusTask();
            }
        }
        catch (Exception exc)
        {
            log.Error(ResourceStringDecoder.GetString(2078696680), exc);
            // Passes isError false, unlike the task bodies, which pass true.
            this.LogUnexpectedError(exc, false);
        }
    }

    private void RunTask(string stopEventName, bool isForced, CancellationToken cancellationToken)
    {
        // Completed tasks are pruned on each new schedule so the tracking collection does not keep
        // finished work.
        schedulerTasksCollection
            .RemoveWhere(t => t.IsCompleted);

        var task = new Task(() => this.RunTaskImpl(stopEventName, isForced, cancellationToken));

        ConfigSubscriptionMonitor.ScheduleTask(task, schedulerTasksCollection, timerTaskScheduler);
        log.Info(ResourceStringDecoder.GetString(2078696506));
    }

    private void RunTaskImpl(
        string stopEventName,
        bool isForced,
        Ellavan.Spa.Common.CancellationToken cancellationToken)
    {
        EventWaitHandle stopEvent = null;
        try
        {
            // An empty name means run without a stop handle; a name that cannot be opened means
            // the run is skipped entirely.
            if (!string.IsNullOrEmpty(stopEventName) && !TryGetStopCollectionEvent(stopEventName, ref stopEvent))
            {
                log.InfoFormat(
                    CultureInfo.InvariantCulture,
                    ResourceStringDecoder.GetString(2078696453),
                    stopEventName);
                return;
            }

            log.DebugFormat(
                CultureInfo.InvariantCulture,
                ResourceStringDecoder.GetString(2078702591),
                stopEventName);

            var task = new DefaultCollectionTask(this.hostTaskManager, cancellationToken);
            task.SetStopHandle(stopEvent);

            // GetStatus receives isForced as its ignoreCurrentStatus-style flag; success writes
            // with forceOverwrite true.
            this.SaveCollectionStatus(task.GetStatus(isForced), true);
        }
        catch (OperationCanceledException exc)
        {
            // Cancellation records its own state with the current UTC time but does not overwrite
            // an existing status.
            this.SaveCollectionStatus(new CollectorStatus
                {
                    State = ResourceStringDecoder.GetString(2078697450),
                    Time = DateTime.UtcNow
                }, false);
            log.Info(ResourceStringDecoder.GetString(2078698619), exc);
            return;
        }
        catch (Exception exc)
        {
            log.Error(ResourceStringDecoder.GetString(2078702537), exc);
            this.LogUnexpectedError(exc, true);
        }
        finally
        {
            // Closes the opened event whether the task completed, was cancelled or failed; stays
            // null when no name was given or it could not be opened.
            stopEvent?.Close();
        }
    }

    private void RunCalculateStatusTask()
    {
        try
        {
            // Uses CancellationToken.None, so Stop does not cancel this calculation through the
            // token source.
            this.SaveCollectionStatus(
                new DefaultCollectionTask(this.hostTaskManager, CancellationToken.None).CalculateStatus(),
                true);
        }
        catch(OperationCanceledException exc)
        {
            this.SaveCollectionStatus(new CollectorStatus
                {
                    State = ResourceStringDecoder.GetString(2078697450),
                    Time = DateTime.UtcNow
                }, false);
            log.Info(ResourceStringDecoder.GetString(2078702381), exc);
            return;
        }
        catch(Exception exc)
        {
            log.Error(ResourceStringDecoder.GetString(2078702344), exc);
            this.LogUnexpectedError(exc, true);
        }
    }

    private static bool TryGetStopCollectionEvent(string eventName, ref EventWaitHandle stopCollectionEvent)
    {
        try
        {
            // OpenExisting throws WaitHandleCannotBeOpenedException when no event with that name
            // exists; other exceptions, such as access errors, propagate to RunTaskImpl's general
            // catch.
            stopCollectionEvent = EventWaitHandle.OpenExisting(eventName);
            return true;
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            return false;
        }
    }

    private void SaveCollectionStatus(CollectorStatus status, bool forceOverwrite)
    {
        // A status whose state passes IsExpectedNodeName is logged and not written.
        if (CollectorNodes.IsExpectedNodeName(status.State))
        {
            log.WarnFormat(ResourceStringDecoder.GetString(2078702442));
            return;
        }

        CollectorNodes.SetCollectorStatus(status, this.sdsName, this.configServer, false, forceOverwrite);
    }

    private static void ScheduleTask(Task task, ReferenceCountWrapperCollection<Task> references, ITaskScheduler scheduler)
    {
        if(task == null)
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078702257));

        if(references == null)
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078702250));

        if(scheduler == null)
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078702239));

        // The task is added to the tracking collection before the scheduler receives it, so
        // RunTask's pruning and WaitForTasks can see it even if it starts at once.
        using (var taskWrapper = WrappersHelper.CreateResourceWrapper(task))
        {
            references.Add(taskWrapper.Get());
            scheduler.Execute(taskWrapper.Detach());
        }
    }

    private bool IsStutteringMode()
    {
        return this.stutteringModeLock.ExecuteWithLock(() => this.subs != null);
    }

    private void LogUnexpectedError(Exception exception, bool isError)
    {
        HostLogUtils.LogUnexpectedError(this.healthDataProvider, exception, isError);
    }

    private static void CleanupTasks(
        ReferenceCountWrapperCollection<Task> collection,
        IEnumerable<ResourceWrapper<Task>> tasks,
        TimeSpan timeout)
    {
        if(collection == null)
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078702224));

        // Tasks still held by the scheduler are dropped from tracking; the remainder goes to the
        // two-argument overload with the timeout.
        collection.RemoveWhere(tasks.Select(x => x.Get()).ToHashSet().Contains);
        CleanupTasks(collection, timeout);
    }

    private void UnregisterFromStutteringModeEvent(IConfigServerSubscription subs)
    {
        try
        {
            this.configSubscriptionsMgr.RemoveSubscription(subs);
        }
        catch(Exception exception)
        {
            // Only core-service-unavailable errors are logged and swallowed; any other error
            // propagates out of Stop.
            if (!CoreUtils.IsCoreServiceUnavailableError(exception))
            {
                throw;
            }

            log.Error(ResourceStringDecoder.GetString(2078702103), exception);
        }
    }

    private IConfigServerSubscription RegisterForStutteringModeEvent()
    {
        IConfigServerSubscription result = null;

        // Subscribes to sub-node changes only, with the three-argument handler as callback.
        var subs = CollectorNodes.CreateSubscription(
            this.configSubscriptionsMgr,
            this.sdsName,
            this.HandleStutteringModeEvent,
            EnumNodeModifyContent.SubNodesOnly);

        var temp = subs;
        if (temp != null)
        {
            result = temp;
        }

        // Also stores the subscription on the field; Start assigns the same value again from the
        // return.
        this.subs = subs;

        return result;
    }

    private void HandleStutteringModeEvent(
        IConfigServerSubscription sender,
        bool isMissing,
        IEnumerable<ISubscribeModification> modifications)
    {
        // Reads the token from whichever source the latest Start created.
        this.HandleStutteringModeEvent(modifications, this.cancellationTokenSource.Token);
    }

    /// <summary>
    /// Guards subs, whose null or non-null value is the monitor's subscribed state.
    /// </summary>
    private readonly ILockPolicy stutteringModeLock = new MonitorResourceLock();
    private readonly string sdsName;
    private readonly IConfigSubscriptionsMgr configSubscriptionsMgr;
    private IConfigServerSubscription subs;
    private readonly IHostBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> hostTaskManager;
    private readonly ITimerTaskScheduler timerTaskScheduler;
    private readonly IConfigServer configServer;
    private readonly IHealthDataProvider healthDataProvider;

    /// <summary>
    /// Thread-safe collection of scheduled tasks, shared by the subscription callback, RunTask and
    /// Stop.
    /// </summary>
    private readonly ReferenceCountWrapperCollection<Task>
        schedulerTasksCollection = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());

    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// Set externally through SetRunning; only read by Start.
    /// </summary>
    private bool isCollectorRun;
    private static readonly ILog log = LogManager.GetCurrentClassLogger();
}

internal sealed class CollectorStatusWaiter : ICollectorStatusHolder
{
    public CollectorStatusWaiter(
        IConfigServer configServer,
        IConfigSubscriptionsMgr configSubscriptionsMgr,
        string sdsName,
        System.Threading.WaitHandle wait)
    {
        this.configServer = configServer;
        this.configSubscriptionsMgr = configSubscriptionsMgr;
        this.sdsName = sdsName;
        this.wait = wait;
        // Null timeout means waits block indefinitely without raising TimeoutExpired.
        this.SetTimeout(null);
        this.SetCanceled(false);
    }

    public TimeSpan? GetTimeout()
    {
        return this.timeout;
    }

    public void SetTimeout(TimeSpan? timeout)
    {
        this.timeout = timeout;
    }

    /// <summary>
    /// Handlers added here subscribe to TimeoutExpired, which is raised each time a wait period
    /// elapses without a signal.
    /// </summary>
    public void AddStatusChanged(EventHandler handler)
    {
        this.TimeoutExpired += handler;
    }

    public void RemoveStatusChanged(EventHandler handler)
    {
        this.TimeoutExpired -= handler;
    }

    public bool IsCanceled()
    {
        return this.isCanceled;
    }

    public void SetCanceled(bool isCanceled)
    {
        this.isCanceled = isCanceled;
    }

    public CollectorStatus GetStatus(bool ignoreCurrentStatus)
    {
        // Prefers the local collector and does not send to other collectors.
        return this.Execute(true, false, ignoreCurrentStatus);
    }

    public CollectorStatus CalculateStatus()
    {
        // Must not be normal full collection
        // Must send request to other hosts
        return this.Execute(false, true, false);
    }

    private CollectorStatus Execute(bool isPreferLocal, bool isSendToOtherCollector, bool ignoreCurrentStatus)
    {
        using(var executor = new CollectorSubscriptionManager(
            this.configServer, 
            this.configSubscriptionsMgr, 
            this.sdsName,
            isPreferLocal,
            isSendToOtherCollector,
            ignoreCurrentStatus))
        {
            var collectorTask = executor.StartSubscription();

            // The completion event is always index 0; the external handle, when given, is index 1,
            // so StopHandleIndex can only be returned when wait is non-null.
            var waitHandles = this.wait == null
                ? new WaitHandle[] {collectorTask.GetStatusContext().CompletedEvent}
                : new WaitHandle[] {collectorTask.GetStatusContext().CompletedEvent, this.wait};

            // WaitAny returns the smallest signaled index, so if completion and stop are both
            // signaled, completion wins and the result is returned.
            if(this.WaitForAnyWithTimeout(waitHandles) == StopHandleIndex)
            {
                // After the stop handle fires, the task is signaled and its completion is awaited
                // before throwing, so the executor is not disposed while the task is still
                // running.
                collectorTask.Signal();
                this.WaitForAnyWithTimeout(new WaitHandle[] { collectorTask.GetStatusContext().CompletedEvent });
                throw new OperationCanceledException();
            }

            return new CollectorStatus(collectorTask.GetStatusContext().Result);
        }
    }

    private int WaitForAnyWithTimeout(WaitHandle[] waitHandles)
    {
        while(true)
        {
            // Re-read each pass so a TimeoutExpired handler can change or clear the timeout; for
            // example, 2.5 seconds gives 2500 ms, and null gives -1 for an infinite wait.
            var timeout = this.GetTimeout() == null ? -1 : (int)this.GetTimeout().Value.TotalMilliseconds;
            var index = WaitHandle.WaitAny(waitHandles, timeout);
            if(index != WaitHandle.WaitTimeout)
            {
                return index;
            }

            // A timeout never ends the wait; it only raises the event and waits again.
            this.OnTimeoutExpired(EventArgs.Empty);
        }
    }

    private void OnTimeoutExpired(EventArgs args)
    {
        this.TimeoutExpired?.Invoke(this, args);
    }

    private event EventHandler TimeoutExpired;

    /// <summary>
    /// Array index of the external wait handle in Execute.
    /// </summary>
    private const int StopHandleIndex = 1;

    private TimeSpan? timeout;
    private bool isCanceled;
    private readonly IConfigSubscriptionsMgr configSubscriptionsMgr;
    private readonly string sdsName;
    private readonly WaitHandle wait;
    private readonly IConfigServer configServer;
}
