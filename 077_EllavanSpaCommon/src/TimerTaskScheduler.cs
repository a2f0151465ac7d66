/*
 * Runs each task through its own System.Threading.Timer, started after StartTime and with no
 * repeat period. A task stays in a scheduled map with its timer until the timer fires. The
 * callback then takes the task out of that map, which also stops and disposes the timer, keeps it
 * in the executed set while it runs, and finally removes and disposes it. Terminating a task or
 * extracting the scheduled tasks before the timer fires stops the timer, so the task never runs.
 * The scheduled map and the executed set each have their own lock, and a third lock guards
 * StartTime and Period.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using global::Common.Logging;

    using Ellavan.Spa.Common;

    /// <summary>
    /// Takes on the scheduling a task.
    /// </summary>
    public sealed class TimerTaskScheduler : ITimerTaskScheduler, ITaskScheduler, IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Minus one millisecond is the value System.Threading.Timer treats as infinite, so it
        /// disables a due time or a repeat period.
        /// </summary>
        private static readonly TimeSpan preventTime = TimeSpan.FromMilliseconds(-1);

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private readonly Dictionary<ResourceWrapper<Task>, Timer> scheduledTasks =
            new Dictionary<ResourceWrapper<Task>, Timer>(new TaskContextComparer());

        private readonly HashSet<ResourceWrapper<Task>> executedTasks = new HashSet<ResourceWrapper<Task>>(new TaskContextComparer());

        private readonly MonitorResourceLock locker = new MonitorResourceLock();

        private readonly MonitorResourceLock executedTasksLock = new MonitorResourceLock();

        private readonly MonitorResourceLock localPropertiesLock = new MonitorResourceLock();

        /// <summary>
        /// Start reads this each time a timer is started, so a change affects only timers started
        /// afterwards, including those restarted by RestartScheduledTasks.
        /// </summary>
        private TimeSpan startTime;

        private TimeSpan period;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A zero start time means a task fires as soon as its timer is started, and the period
        /// argument disables repetition.
        /// </summary>
        public TimerTaskScheduler()
            : this(TimeSpan.Zero, TimerTaskScheduler.PreventPeriodicTime)
        {
        }

        public TimerTaskScheduler(TimeSpan startTime)
            : this(startTime, TimerTaskScheduler.PreventPeriodicTime)
        {
        }

        /// <summary>
        /// Every public constructor passes PreventPeriodicTime here, and the Period setter is
        /// private.
        /// </summary>
        private TimerTaskScheduler(TimeSpan startTime, TimeSpan period)
        {
            this.startTime = startTime;
            this.period = period;
        }

        #endregion

        #region Public Properties

        public TimeSpan StartTime
        {
            get
            {
                return Utils.ExecuteWithLock(this.localPropertiesLock, () => this.startTime);
            }

            set
            {
                Utils.ExecuteWithLock(this.localPropertiesLock, () => this.startTime = value);
            }
        }

        #endregion

        #region Properties

        private TimeSpan Period
        {
            get
            {
                return Utils.ExecuteWithLock(this.localPropertiesLock, () => this.period);
            }

            set
            {
                Utils.ExecuteWithLock(this.localPropertiesLock, () => this.period = value);
            }
        }

        #endregion

        #region ITimerTaskScheduler Members

        public bool IsEmpty
        {
            get
            {
                using (new AutoLock(this.locker))
                {
                    // True only when no task is waiting on a timer and none is running.
                    return !this.scheduledTasks.Any() && !this.executedTasks.Any();
                }
            }
        }

        #endregion

        #region ITaskScheduler Members

        public void Execute(Task task, bool ownTask)
        {
            var context = new ResourceWrapper<Task>(task, ownTask);
            
            try
            {
                // The timer is created stopped and is started only after it has been added to the
                // map, so its callback finds the wrapper registered.
                var timer = this.GetTimer(context);
                this.AddScheduledTask(context, timer);
                this.Start(timer);
            }
            catch
            {
                // On any failure the wrapper is detached and then removed together with its timer,
                // and the original exception is rethrown.
                context.Detach();
                this.SafeRemoveScheduledTask(context);
                throw;
            }
        }

        public void RestartScheduledTasks()
        {
            using (new AutoLock(this.locker))
            {
                // Each waiting timer is reset to the current StartTime and Period, so a timer that
                // has already counted down part of its delay waits the full delay again.
                foreach (var item in this.scheduledTasks)
                {
                    this.Start(item.Value);
                }
            }
        }

        public void Terminate(Task task)
        {
            // The boolean result is dropped, and a task whose timer has already fired is not
            // affected.
            this.RemoveScheduledTask(task);
        }
        
        #endregion

        #region IDisposable Members

        public IEnumerable<ResourceWrapper<Task>> ExtractScheduledTasks()
        {
            IDictionary<ResourceWrapper<Task>, Timer> tasks;
            using (new AutoLock(this.locker))
            {
                // The map is copied and cleared under the lock. The timers are stopped and
                // disposed outside the lock, and the wrappers are returned without being disposed.
                tasks = this.scheduledTasks.Clone(CreateStrategy.CreateNoCopy);
                this.scheduledTasks.Clear();
            }

            tasks.ForEach(i => TimerTaskScheduler.DeleteTimer(i.Value));

            // ToList builds the list of keys now, so the returned sequence does not enumerate the
            // copied map later.
            return tasks.Select(i => i.Key).ToList();
        }

        public void RemoveScheduledTasks()
        {
            Utils.Dispose(this.ExtractScheduledTasks(), false);
        }

        public bool RemoveScheduledTask(Task task)
        {
            using (new AutoLock(this.locker))
            {
                // Matching is by reference on the wrapped task. The wrapper that is found has its
                // timer stopped, and the wrapper itself is disposed.
                var item =
                    this.scheduledTasks.Where(i => ReferenceEquals(i.Key.Get(), task)).Select(i => i.Key).FirstOrDefault();
                if (item != null)
                {
                    TimerTaskScheduler.RemoveTaskCore(this.scheduledTasks, item, true);
                }

                return item != null;
            }
        }

        public void Dispose()
        {
            // Only tasks still waiting are disposed. A task whose timer has already fired stays in
            // the executed set until its callback finishes.
            this.ExtractScheduledTasks().ForEach(i => i.Dispose());
        }

        public static TimeSpan PreventStartTime
        {
            get
            {
                return TimerTaskScheduler.preventTime;
            }
        }

        public static TimeSpan PreventPeriodicTime
        {
            get
            {
                return TimerTaskScheduler.preventTime;
            }
        }

        #endregion

        #region Methods

        public static TimerTaskScheduler GetImmediateStartScheduler()
        {
            return new TimerTaskScheduler(TimeSpan.Zero);
        }

        private void Start(Timer timer)
        {
            // Both properties take localPropertiesLock, so each value is read whole even while
            // another thread sets it.
            timer.Change(this.StartTime, this.Period);
        }

        private static void Stop(Timer timer)
        {
            // Minus one for both due time and period disables the timer before it is disposed.
            timer.Change(-1, -1);
        }

        private Timer GetTimer(ResourceWrapper<Task> task)
        {
            // The callback captures the wrapper; the timer's state argument is not used.
            return new Timer(state => this.ExecuteCore(task));
        }

        private void ExecuteCore(ResourceWrapper<Task> task)
        {
            try
            {
                TimerTaskScheduler.logger.Debug("Execute scheduled task starting.");
                // The move also stops and disposes this timer through RemoveTaskCore. It fails
                // when Terminate or extraction removed the wrapper first.
                var isMoved = this.MoveScheduledTaskToExecuted(task);

                if (isMoved) 
                {
                    task.Get().Execute();
                }
                else
                {
                    TimerTaskScheduler.logger.Debug("Skip task for executed, because was removed from scheduled");
                }
            }
            catch (OperationCanceledException)
            {
                TimerTaskScheduler.logger.Info("Task has been cancelled");
            }
            catch (Exception ex)
            {
                TimerTaskScheduler.logger.Error("Execute task failed.", ex);
            }
            finally
            {
                // Unlike in ThreadPoolTaskScheduler, this removal runs even when the move failed.
                this.SafeRemoveExecutedTask(task);
            }
        }

        private bool MoveScheduledTaskToExecuted(ResourceWrapper<Task> task)
        {
            // The executed-set lock is taken first and the scheduled-map lock inside it, through
            // RemoveScheduledTask.
            using (new AutoLock(this.executedTasksLock))
            {
                var result = this.RemoveScheduledTask(task, false);

                if (result) 
                {
                    this.executedTasks.Add(task);
                }

                return result;
            }
        }

        private void AddScheduledTask(ResourceWrapper<Task> task, Timer timer)
        {
            using (new AutoLock(this.locker))
            {
                // Dictionary.Add throws when a key is already present under TaskContextComparer,
                // and that failure lands in Execute's catch block.
                this.scheduledTasks.Add(task, timer);
            }
        }

        private void SafeRemoveScheduledTask(ResourceWrapper<Task> task)
        {
            try
            {
                this.RemoveScheduledTask(task, true);
            }
            catch (Exception ex)
            {
                TimerTaskScheduler.logger.Error("Remove task failed.", ex);
            }
        }

        private void SafeRemoveExecutedTask(ResourceWrapper<Task> task)
        {
            try
            {
                this.RemoveExecutedTask(task, true);
            }
            catch (Exception ex)
            {
                TimerTaskScheduler.logger.Error("Remove task failed.", ex);
            }
        }

        private bool RemoveScheduledTask(ResourceWrapper<Task> task, bool dispose)
        {
            using (new AutoLock(this.locker))
            {
                return TimerTaskScheduler.RemoveTaskCore(this.scheduledTasks, task, dispose);
            }
        }

        private bool RemoveExecutedTask(ResourceWrapper<Task> task, bool dispose)
        {
            return this.executedTasks.RemoveTask(task, this.executedTasksLock, dispose);
        }

        private static bool RemoveTaskCore(
            IDictionary<ResourceWrapper<Task>, Timer> tasks,
            ResourceWrapper<Task> task,
            bool disposeTask)
        {
            Timer timer;
            // When the wrapper is not in the map, nothing is changed and false is returned.
            var result = tasks.TryGetValue(task, out timer);
            if (result)
            {
                tasks.Remove(task);
                // The timer is always stopped and disposed on removal. disposeTask controls only
                // the wrapper, which lets the move to the executed set keep it for running.
                TimerTaskScheduler.DeleteTimer(timer);

                if (disposeTask)
                {
                    task.Dispose();
                }
            }

            return result;
        }

        private static void DeleteTimer(Timer timer)
        {
            // A null timer is ignored.
            if (timer != null) 
            {
                TimerTaskScheduler.Stop(timer);
                timer.Dispose();
            }
        }

        #endregion
    }
}
