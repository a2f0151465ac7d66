/*
 * Joins an immediate worker pool and a deferred processor and passes tasks between them. The
 * deferred processor's TaskReady event hands ready tasks straight to the worker pool. Tasks that
 * end with RetryNeeded go back to the deferred side, wrapped in GenericDeferredTask if they are
 * not already deferred. The enqueue methods first remove the task from both sides under _syncRoot,
 * so the same task is not queued twice through this class. Start and Stop check _isStarted, so
 * repeated calls do nothing.
 */
using System;
using TaskLib;
using UAVR.Common;
using UAVR.Tasks.Common.DeferedProcessing;

namespace UAVR.Tasks.Common
{
    /// <summary>
    /// содержит две отделных очереди задач
    ///  очередь немедленных задач и очередь отложенных задач
    /// </summary>
    public class CompositeProcessor : ITaskProcessor, IDeferredTaskProcessor
    {
        private readonly object _syncRoot = new object();
        private readonly InstantTaskProcessor _worker;
        private readonly DeferedTaskProcessor _deferredTaskProcessor;
        /// <summary>
        /// The delay given to tasks that return RetryNeeded but do not implement IDeferredTask.
        /// </summary>
        private readonly TimeSpan defaultDeferrPeriod;
        private ILogger _logger;
        private bool _isStarted = false;

        public CompositeProcessor(ILogger logger, int instantWorkerThreads, TimeSpan deferrCheckPeriod, TimeSpan defaultDeferrPeriod)
        {
            _logger = logger;
            this.defaultDeferrPeriod = defaultDeferrPeriod;

            this._worker = new InstantTaskProcessor(logger, instantWorkerThreads);
            this._worker.TaskExecutionDone +=TaskDoneHandler;
          

            this._deferredTaskProcessor = new DeferedTaskProcessor(logger, deferrCheckPeriod);
            // Ready deferred tasks go straight to the worker rather than through EnqueueTask, so
            // no _syncRoot lock or removal runs on this path.
            this._deferredTaskProcessor.TaskReady += _worker.EnqueueTask;
        }

        
        /// <summary>
        /// Runs on a worker thread after each task. Only RetryNeeded is acted on; every other
        /// status is ignored here.
        /// </summary>
        protected void TaskDoneHandler(ITask task, TaskExecutionStatusEnum taskResult)
        {

            //если задача была отложена, и теперь требует повторного выполнения - добавляем её в очередь отложенных задач
            if (taskResult == TaskExecutionStatusEnum.RetryNeeded)
            {
                _logger.Info("Task {0} returned with status RetryNeeded. Moving to deferred queue", task);
                // удаляем задачу из очереди  выполняемых, т.к. она выполняется вызывающим кодом
                this.RemoveTask(task);
                // A task that already carries its own deferral is queued again as it is; any other
                // task is wrapped with defaultDeferrPeriod.
                IDeferredTask deferredTask;
                if ((deferredTask = task as IDeferredTask) != null)
                    _deferredTaskProcessor.EnqueueDeferredTask(deferredTask);
                else
                    _deferredTaskProcessor.EnqueueDeferredTask(new GenericDeferredTask(_logger, task, defaultDeferrPeriod));
            }
        }

        public void Start()
        {
            // Double-checked: the outer read skips the lock once the processor has started, and
            // the inner read keeps two racing callers from starting both parts twice.
            if (!_isStarted)
                lock (_syncRoot)
                    if (!_isStarted)
                    {
                        _worker.Start();
                        _deferredTaskProcessor.Start();
                        _isStarted = true;
                    }
        }


        public void Stop(bool waitWorkers, TimeSpan correctStopTimeout, TimeSpan interruptTimeout)
        {
            if (_isStarted)
                lock (_syncRoot)
                    if (_isStarted)
                    {
                        // The deferred side is stopped before the workers receive their stop
                        // markers, because its TaskReady event feeds the worker queue.
                        _deferredTaskProcessor.Stop();
                        _worker.Stop(waitWorkers,correctStopTimeout, interruptTimeout);
                        _isStarted = false;
                    }
        }

        public void EnqueueTask(ITask task)
        {
            // The lock is reentrant, so the nested RemoveTask can take _syncRoot again. Removal
            // and enqueue then act as one step for other callers of this class.
            lock (_syncRoot)
            {
                this.RemoveTask(task);// чтобы задача не оказалась в двух очередях

                _worker.EnqueueTask(task);
            }
        }

        public void RemoveTask(ITask task)
        {
            lock (_syncRoot)
            {

                _worker.RemoveTask(task);
                IDeferredTask deferredTask;
                // Only IDeferredTask instances can sit in the deferred queue, so other tasks skip
                // that removal.
                if ((deferredTask = task as IDeferredTask) != null)
                    _deferredTaskProcessor.RemoveDeferredTask(deferredTask);
            }
        }

        public void EnqueueDeferredTask(IDeferredTask task)
        {
            lock (_syncRoot)
            {
                // Clears any copy from both queues before scheduling. For example, a task still
                // waiting in the worker queue is taken out and runs only after its delay.
                RemoveTask(task);
                _deferredTaskProcessor.EnqueueDeferredTask(task);
            }
        }

        /// <summary>
        /// Same as RemoveTask: the task is removed from both queues, whichever side it was on.
        /// </summary>
        public void RemoveDeferredTask(IDeferredTask task)
        {
            this.RemoveTask(task);
        }
    }
}
