using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using SpaTask = Ellavan.Spa.Common.Task;

// The background task framework of the SPA host (001): tasks run on timers the scheduler factory
// gives, once or again after their period, and report their run, error and cancellation.
// Written from its callers.

namespace Ellavan.Spa.Common.Core.Tasks
{
    public enum TaskStatus
    {
        Running,
        Completed
    }

    public interface IBackgroundTaskManager
    {
        void Start();

        void Stop(TimeSpan timeout);
    }

    /// <summary>
    /// A background task manager that starts and stops its tasks through StartTaskCore and
    /// StopTaskCore.
    /// </summary>
    public abstract class BackgroundTaskManager : IBackgroundTaskManager
    {
        private readonly CancellationToken cancellationToken;

        protected BackgroundTaskManager(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        protected CancellationToken CancellationToken
        {
            get { return cancellationToken; }
        }

        public void Start()
        {
            StartTaskCore();
        }

        public void Stop(TimeSpan timeout)
        {
            StopTaskCore(timeout);
        }

        protected abstract void StartTaskCore();

        protected abstract void StopTaskCore(TimeSpan waitTimeout);

        protected static IThreadingModel GetThreadingModel()
        {
            return new MultithreadedModel<MonitorResourceLock>();
        }
    }

    public class SimpleTaskManagerRunEventArgs<T> : EventArgs
    {
        public SimpleTaskManagerRunEventArgs(T context)
        {
            Context = context;
        }

        public T Context { get; private set; }
    }

    public class TaskErrorEventArgs<T> : ErrorEventArgs
    {
        public TaskErrorEventArgs(T context, Exception exception) : base(exception)
        {
            Context = context;
        }

        public T Context { get; private set; }
    }

    public class TaskCanceledEventArgs<T> : EventArgs
    {
        public TaskCanceledEventArgs(T context)
        {
            Context = context;
        }

        public T Context { get; private set; }
    }

    /// <summary>
    /// Runs a context's action on the scheduler's timer, once or periodically, and keeps the
    /// tasks that are scheduled or running until they end.
    /// </summary>
    public abstract class TaskManagerBase<T> : IDisposable
    {
        private readonly ICreationPolicy<ITimerTaskScheduler> schedulerFactory;
        private readonly IThreadingModel threadingModel;
        private readonly ILog logger;
        private readonly ILockPolicy tasksLock = new MonitorResourceLock();
        private readonly Dictionary<SpaTask, KeyValuePair<ITimerTaskScheduler, ReferenceCountWrapper<SpaTask>>> tasks = new Dictionary<SpaTask, KeyValuePair<ITimerTaskScheduler, ReferenceCountWrapper<SpaTask>>>();
        private volatile bool removed;

        protected TaskManagerBase(ICreationPolicy<ITimerTaskScheduler> schedulerFactory, IThreadingModel threadingModel, ILog logger)
        {
            if (schedulerFactory == null) throw new ArgumentNullException("schedulerFactory");
            this.schedulerFactory = schedulerFactory;
            this.threadingModel = threadingModel;
            this.logger = logger ?? LogManager.GetLogger(GetType());
        }

        public bool IsEmpty
        {
            get { return Utils.ExecuteWithLock(tasksLock, () => tasks.Count == 0); }
        }

        public ILog GetLogger()
        {
            return logger;
        }

        public ReferenceCountWrapper<SpaTask> ScheduleTask(TimeSpan delay, T context, CancellationToken cancellationToken)
        {
            return Schedule(delay, context, null, cancellationToken);
        }

        public void SchedulePeriodicTask(TimeSpan delay, T context, Func<TimeSpan> getPeriod, CancellationToken cancellationToken)
        {
            Schedule(delay, context, getPeriod, cancellationToken).Release();
        }

        public void RemoveScheduledTask()
        {
            removed = true;
            var scheduled = Utils.ExecuteWithLock(tasksLock, () => tasks.ToList());
            foreach (var pair in scheduled)
            {
                pair.Value.Key.RemoveScheduledTasks();
                if (pair.Value.Key.IsEmpty)
                {
                    Forget(pair.Key);
                }
            }
        }

        public IEnumerable<ReferenceCountWrapper<SpaTask>> GetCurrentTasks()
        {
            return Utils.ExecuteWithLock(tasksLock, () => tasks.Values.Select(v => { v.Value.AddRef(); return v.Value; }).ToList());
        }

        /// <summary>
        /// Waits for the tasks scheduled or running now (not the runs a periodic task schedules
        /// after them); false when the timeout passes first.
        /// </summary>
        public bool WaitAllTasks(TimeSpan timeout, CancellationToken cancellationToken)
        {
            DateTime end = DateTime.UtcNow + timeout;
            List<SpaTask> current = Utils.ExecuteWithLock(tasksLock, () => tasks.Keys.ToList());
            while (Utils.ExecuteWithLock(tasksLock, () => current.Any(tasks.ContainsKey)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }

        public virtual void Dispose()
        {
            RemoveScheduledTask();
        }

        protected abstract void Run(T context, CancellationToken cancellationToken);

        private ReferenceCountWrapper<SpaTask> Schedule(TimeSpan delay, T context, Func<TimeSpan> getPeriod, CancellationToken cancellationToken)
        {
            removed = false;
            SpaTask task = null;
            task = new SpaTask(() => Execute(task, context, getPeriod, cancellationToken), cancellationToken);
            ITimerTaskScheduler scheduler = schedulerFactory.Create();
            scheduler.StartTime = delay < TimeSpan.Zero ? TimeSpan.Zero : delay;
            var wrapper = new ReferenceCountWrapper<SpaTask>(task, threadingModel);
            wrapper.AddRef();
            Utils.ExecuteWithLock(tasksLock, () => tasks[task] = new KeyValuePair<ITimerTaskScheduler, ReferenceCountWrapper<SpaTask>>(scheduler, wrapper));
            scheduler.Execute(task, false);
            return wrapper;
        }

        private void Execute(SpaTask task, T context, Func<TimeSpan> getPeriod, CancellationToken cancellationToken)
        {
            try
            {
                Run(context, cancellationToken);
            }
            finally
            {
                Forget(task);
                if (getPeriod != null && !removed && !cancellationToken.IsCancellationRequested)
                {
                    Schedule(getPeriod(), context, getPeriod, cancellationToken).Release();
                }
            }
        }

        private void Forget(SpaTask task)
        {
            KeyValuePair<ITimerTaskScheduler, ReferenceCountWrapper<SpaTask>> entry;
            bool found;
            using (new AutoLock(tasksLock))
            {
                found = tasks.TryGetValue(task, out entry);
                tasks.Remove(task);
            }
            if (found)
            {
                // The scheduler is disposed off its own timer thread, which may be the caller's; the
                // task once it has run (a task removed before it ran is only dropped).
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    entry.Key.Dispose();
                    if (task.Status != Ellavan.Spa.Common.TaskStatus.Created && task.Wait(TimeSpan.FromMinutes(1)))
                    {
                        entry.Value.Release();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Runs the context handed to it: each run raises TaskExecuted; an error TaskError and a
    /// cancellation TaskCanceled.
    /// </summary>
    public class SimpleTaskManager<T> : TaskManagerBase<T>
    {
        public SimpleTaskManager(ICreationPolicy<ITimerTaskScheduler> schedulerFactory, IThreadingModel threadingModel, ILog logger)
            : base(schedulerFactory, threadingModel, logger)
        {
        }

        public event EventHandler<SimpleTaskManagerRunEventArgs<T>> TaskExecuted;

        public event EventHandler<ErrorEventArgs> TaskError;

        public event EventHandler<EventArgs> TaskCanceled;

        protected override void Run(T context, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                TaskExecuted?.Invoke(this, new SimpleTaskManagerRunEventArgs<T>(context));
            }
            catch (OperationCanceledException)
            {
                TaskCanceled?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                GetLogger().Error("Task failed", ex);
                TaskError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }
    }

    public delegate void SynchronizationTaskAction(
        IHealthDataProvider healthDataProvider,
        bool manuallyTriggered,
        bool forceStart,
        Reference<bool> restartTask,
        CancellationToken cancellationToken);

    public delegate DefaultDataCollectionTaskResult DefaultDataCollectionTaskAction<T>(
        IHealthDataProvider healthProvider,
        T context,
        Reference<bool> reloadConfiguration,
        CancellationToken cancellationToken,
        bool manuallyTriggered,
        bool forceStart);

    public class SynchronizeTaskParameters
    {
        public SynchronizeTaskParameters(SynchronizationTaskAction action, ICreationPolicy<HealthProviderProxy> healthProviderResource, bool manuallyTriggered, bool forceStart)
        {
            Action = action;
            HealthProviderResource = healthProviderResource;
            ManuallyTriggered = manuallyTriggered;
            ForceStart = forceStart;
        }

        public SynchronizationTaskAction Action { get; private set; }

        public ICreationPolicy<HealthProviderProxy> HealthProviderResource { get; private set; }

        public bool ManuallyTriggered { get; private set; }

        public bool ForceStart { get; private set; }
    }

    public interface ISynchronizeTaskManager
    {
        bool WaitAllTasks(TimeSpan timeout, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Runs the configuration synchronization; a run that asks for it (restartTask) runs again.
    /// </summary>
    public class SynchronizeTaskManager : TaskManagerBase<SynchronizeTaskParameters>, ISynchronizeTaskManager
    {
        public SynchronizeTaskManager(ICreationPolicy<ITimerTaskScheduler> schedulerFactory, IThreadingModel threadingModel, ILog logger)
            : base(schedulerFactory, threadingModel, logger)
        {
        }

        public event EventHandler<ErrorEventArgs> TaskError;

        public event EventHandler<EventArgs> TaskCanceled;

        protected override void Run(SynchronizeTaskParameters context, CancellationToken cancellationToken)
        {
            try
            {
                var restart = new Reference<bool>(true);
                while (restart.Value)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    restart.Value = false;
                    context.Action(context.HealthProviderResource.Create(), context.ManuallyTriggered, context.ForceStart, restart, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                TaskCanceled?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                GetLogger().Error("Synchronization task failed", ex);
                TaskError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }
    }

    public class DefaultDataCollectionTaskResult
    {
        public DefaultDataCollectionTaskResult(bool isCanceled)
        {
            IsCanceled = isCanceled;
            ReportedLogLevels = new HashSet<LogEventLevel>();
        }

        public bool IsCanceled { get; set; }

        public HashSet<LogEventLevel> ReportedLogLevels { get; private set; }
    }

    public class DefaultDataCollectionTaskParameters<T>
    {
        public DefaultDataCollectionTaskParameters(
            DefaultDataCollectionTaskAction<T> action,
            SynchronizationTaskAction synchronizationAction,
            ICreationPolicy<HealthProviderProxy> healthProviderResource,
            ICreationPolicy<HealthProviderProxy> commonHealthProviderResource,
            Func<TimeSpan> getTrialPeriodOverDelay,
            T context,
            bool forceStart,
            bool manuallyTriggered)
        {
            Action = action;
            SynchronizationAction = synchronizationAction;
            HealthProviderResource = healthProviderResource;
            CommonHealthProviderResource = commonHealthProviderResource;
            GetTrialPeriodOverDelay = getTrialPeriodOverDelay;
            Context = context;
            ForceStart = forceStart;
            ManuallyTriggered = manuallyTriggered;
        }

        public DefaultDataCollectionTaskAction<T> Action { get; private set; }

        public SynchronizationTaskAction SynchronizationAction { get; private set; }

        public ICreationPolicy<HealthProviderProxy> HealthProviderResource { get; private set; }

        public ICreationPolicy<HealthProviderProxy> CommonHealthProviderResource { get; private set; }

        public Func<TimeSpan> GetTrialPeriodOverDelay { get; private set; }

        public T Context { get; private set; }

        public bool ForceStart { get; private set; }

        public bool ManuallyTriggered { get; private set; }
    }

    public class DefaultDataCollectionTaskEventArgs<T> : EventArgs
    {
        public DefaultDataCollectionTaskEventArgs(T context, HealthProviderProxy healthProvider)
        {
            Context = context;
            HealthProvider = healthProvider;
        }

        public T Context { get; private set; }

        public HealthProviderProxy HealthProvider { get; private set; }
    }

    public class DefaultDataCollectionTaskFinishEventArgs<T> : DefaultDataCollectionTaskEventArgs<T>
    {
        public DefaultDataCollectionTaskFinishEventArgs(T context, HealthProviderProxy healthProvider, DefaultDataCollectionTaskResult result)
            : base(context, healthProvider)
        {
            Result = result;
        }

        public DefaultDataCollectionTaskResult Result { get; private set; }
    }

    public class SynchronizeTaskTimeoutReachedEventArgs : EventArgs
    {
        public SynchronizeTaskTimeoutReachedEventArgs(IHealthDataProvider healthProvider)
        {
            HealthProvider = healthProvider;
        }

        public IHealthDataProvider HealthProvider { get; private set; }
    }

    /// <summary>
    /// Runs a container's default data collection once the synchronization in progress ends,
    /// one run per context at a time (TryLockCore/UnlockCore).
    /// </summary>
    public class DefaultDataCollectionTaskManager<T> : TaskManagerBase<DefaultDataCollectionTaskParameters<T>>
    {
        private static readonly TimeSpan SynchronizeTaskTimeout = TimeSpan.FromMinutes(10);
        private readonly ISynchronizeTaskManager synchronizeTaskManager;
        private readonly ICasLockPolicy lockPolicy;

        public DefaultDataCollectionTaskManager(
            ICreationPolicy<ITimerTaskScheduler> schedulerFactory,
            IThreadingModel threadingModel,
            ISynchronizeTaskManager synchronizeTaskManager,
            ILog logger,
            ICasLockPolicy lockPolicy)
            : base(schedulerFactory, threadingModel, logger)
        {
            this.synchronizeTaskManager = synchronizeTaskManager;
            this.lockPolicy = lockPolicy;
        }

        public event EventHandler<TaskErrorEventArgs<DefaultDataCollectionTaskParameters<T>>> TaskError;

        public event EventHandler<TaskCanceledEventArgs<DefaultDataCollectionTaskParameters<T>>> TaskCanceled;

        public event EventHandler<DefaultDataCollectionTaskEventArgs<T>> TaskStarting;

        public event EventHandler<DefaultDataCollectionTaskFinishEventArgs<T>> TaskFinished;

        public event EventHandler<SynchronizeTaskTimeoutReachedEventArgs> SynchronizeTaskTimeoutReached;

        protected virtual bool TryLockCore(DefaultDataCollectionTaskParameters<T> parameters)
        {
            return lockPolicy == null || lockPolicy.TryLock();
        }

        protected virtual void UnlockCore(DefaultDataCollectionTaskParameters<T> parameters)
        {
            lockPolicy?.Unlock();
        }

        protected override void Run(DefaultDataCollectionTaskParameters<T> parameters, CancellationToken cancellationToken)
        {
            if (!TryLockCore(parameters))
            {
                GetLogger().InfoFormat(CultureInfo.InvariantCulture, "[{0}] Default data collection is already running", parameters.Context);
                return;
            }
            try
            {
                HealthProviderProxy healthProvider = parameters.HealthProviderResource.Create();
                if (synchronizeTaskManager != null && !synchronizeTaskManager.WaitAllTasks(SynchronizeTaskTimeout, cancellationToken))
                {
                    SynchronizeTaskTimeoutReached?.Invoke(this, new SynchronizeTaskTimeoutReachedEventArgs(parameters.CommonHealthProviderResource.Create()));
                }
                TaskStarting?.Invoke(this, new DefaultDataCollectionTaskEventArgs<T>(parameters.Context, healthProvider));
                DefaultDataCollectionTaskResult result = null;
                try
                {
                    result = parameters.Action(healthProvider, parameters.Context, new Reference<bool>(false), cancellationToken, parameters.ManuallyTriggered, parameters.ForceStart);
                }
                finally
                {
                    TaskFinished?.Invoke(this, new DefaultDataCollectionTaskFinishEventArgs<T>(parameters.Context, healthProvider, result));
                }
            }
            catch (OperationCanceledException)
            {
                TaskCanceled?.Invoke(this, new TaskCanceledEventArgs<DefaultDataCollectionTaskParameters<T>>(parameters));
            }
            catch (Exception ex)
            {
                GetLogger().Error("Default data collection failed", ex);
                TaskError?.Invoke(this, new TaskErrorEventArgs<DefaultDataCollectionTaskParameters<T>>(parameters, ex));
            }
            finally
            {
                UnlockCore(parameters);
            }
        }
    }

    public static class TaskUtils
    {
        public static bool WaitAllTasks(TimeSpan timeout, ILog logger, IEnumerable<ReferenceCountWrapper<SpaTask>> tasks)
        {
            DateTime end = DateTime.UtcNow + timeout;
            bool done = true;
            foreach (SpaTask task in tasks.Select(t => t.Get()).Where(t => t != null))
            {
                TimeSpan left = end - DateTime.UtcNow;
                done &= task.IsCompleted || task.Status == Ellavan.Spa.Common.TaskStatus.Created || task.Wait(left > TimeSpan.Zero ? left : TimeSpan.Zero);
            }
            if (!done && logger != null)
            {
                logger.Warn("Not all tasks have finished in " + timeout);
            }
            return done;
        }
    }

    public static class ScheduleUtils
    {
        /// <summary>
        /// The first daily run: today's delivery time, or tomorrow's when it has passed.
        /// </summary>
        public static DateTime GetFirstDataCollectionTime(DateTime now, TimeSpan deliveryTime)
        {
            DateTime first = now.Date + deliveryTime;
            return first < now ? first.AddDays(1) : first;
        }

        /// <summary>
        /// The first run after the given time in the series that starts at first and repeats
        /// every period.
        /// </summary>
        public static DateTime GetNextDataCollectionTime(DateTime time, DateTime first, TimeSpan period)
        {
            if (time < first || period <= TimeSpan.Zero)
            {
                return first;
            }
            long passed = (time - first).Ticks / period.Ticks;
            return first + TimeSpan.FromTicks(period.Ticks * passed);
        }
    }
}
