/*
 * Extends the default data collection task manager so that a container context can hold only one
 * task lock at a time, using three concurrent sets supplied by the caller. A lock succeeds only
 * when the base lock succeeds and the context can be added to taskContexts; a refused context is
 * recorded in pendingDDCTasks and dropped from it on a later successful lock. Unlocking removes
 * the context and every HostItemKey of that container from the sets before the base unlock runs.
 */
namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    using System;
    using System.Globalization;
    using System.Linq;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Tasks;

    using global::Common.Logging;

    /// <summary>
    /// Container aware default data collection task manager
    /// </summary>
    internal class HostDefaultDataCollectionTaskManager : DefaultDataCollectionTaskManager<string>
    {
        /// <summary>
        /// Contexts currently locked by this manager; added on a successful lock and removed in
        /// UnlockCore.
        /// </summary>
        private readonly ConcurrentSet<string> taskContexts;

        /// <summary>
        /// Contexts whose lock attempt was refused and which have not yet been locked since.
        /// </summary>
        private readonly ConcurrentSet<string> pendingDDCTasks;

        /// <summary>
        /// Item keys being processed; UnlockCore removes all keys of a container when that
        /// container is unlocked.
        /// </summary>
        private readonly ConcurrentSet<HostItemKey> itemsRequestProcessing;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostDefaultDataCollectionTaskManager"/> class
        /// </summary>
        /// <remarks>
        /// See <see cref="ConcurrentTaskManager{TParameters}"/> for parameters information
        /// </remarks>
        public HostDefaultDataCollectionTaskManager(ConcurrentSet<string> taskContexts,
            ConcurrentSet<string> pendingDDCTasks,
            ConcurrentSet<HostItemKey> itemRequestProcessing,
            ICreationPolicy<ITimerTaskScheduler> timerTaskSchedulerFactory,
            IThreadingModel threadingModel,
            ISynchronizeTaskManager synchronizeTaskManager,
            ILog logger)
            : base(timerTaskSchedulerFactory, threadingModel, synchronizeTaskManager, logger, new NoCasLockPolicy())
        {
            this.taskContexts = taskContexts;
            this.itemsRequestProcessing = itemRequestProcessing;
            this.pendingDDCTasks = pendingDDCTasks;
        }

        /// <summary>
        /// Tries to lock for common data collection task
        /// </summary>
        /// <param name="parameters">Task parameters</param>
        /// <returns>True if lock has successully acquired, otherwise false</returns>
        protected override bool TryLockCore(DefaultDataCollectionTaskParameters<string> parameters)
        {
            // Short-circuit: if the base lock fails, taskContexts is not touched, so the context
            // is not left marked as locked.
            var added = base.TryLockCore(parameters) && this.taskContexts.Add(parameters.Context);

            if (added)
            {
                if (this.pendingDDCTasks.Contains(parameters.Context))
                {
                    this.pendingDDCTasks.Remove(parameters.Context);
                    this.GetLogger().InfoFormat(CultureInfo.InvariantCulture, "Container {0} has been removed from pending ddc tasks", parameters.Context);
                }
            }

            // Refused attempts are remembered so the container shows as waiting; the Contains
            // check stops the same container from being added and logged again on each retry.
            if (!added && !pendingDDCTasks.Contains(parameters.Context))
            {
                this.pendingDDCTasks.Add(parameters.Context);
                this.GetLogger().InfoFormat(CultureInfo.InvariantCulture,"Container {0} has been added to pending ddc tasks", parameters.Context);
            }

            return added;
        }

        /// <summary>
        /// Unlocks object for common data collection task
        /// </summary>
        /// <param name="parameters">Task parameters</param>
        protected override void UnlockCore(DefaultDataCollectionTaskParameters<string> parameters)
        {
            // ToList snapshots the matching keys, so removing them does not change the set while
            // it is being enumerated.
            foreach (var item in this.itemsRequestProcessing.Where(x => x.ContainerId == parameters.Context).ToList())
            {
                this.itemsRequestProcessing.Remove(item);
            }

            // Local bookkeeping is cleared before the base unlock, so the next lock on this
            // context passes the taskContexts check once the base lock is free.
            this.taskContexts.Remove(parameters.Context);

            base.UnlockCore(parameters);
        }
    }
}
