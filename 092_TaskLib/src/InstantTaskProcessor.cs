/*
 * Runs queued tasks on a fixed pool of worker threads. EnqueueTask adds a task under the queue
 * lock and pulses one waiting worker. Each worker waits while the queue is empty, takes one task,
 * runs it outside the lock and raises TaskExecutionDone with the result. A null task is the stop
 * marker: Stop enqueues one per worker, and a worker leaves its loop when it takes one. Start must
 * run before Stop with waitForWorkers set, because the thread array holds null entries until Start
 * fills it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TaskLib.Collections;
using UAVR.Common;

namespace TaskLib
{
    public class InstantTaskProcessor : ITaskProcessor
    {
        /// <summary>
        /// Signature of the completion event. It gets the task and the status DoTask returned,
        /// which includes FailedByException when Execute threw.
        /// </summary>
        public delegate void TaskDoneCallback(ITask task, TaskExecutionStatusEnum taskExecutionResult);

        /// <summary>
        /// Raised on the worker thread that ran the task, after execution and outside the queue
        /// lock, so handlers can call EnqueueTask or RemoveTask.
        /// </summary>
        public event TaskDoneCallback TaskExecutionDone;
        private readonly object _syncObjectQueue = new object();
        private readonly object _syncObjectStop = new object();

        /// <summary>
        /// Shared by all workers and guarded by _syncObjectQueue; every access in this class
        /// happens inside that lock.
        /// </summary>
        protected UniqueItemQueue<ITask> Queue = new UniqueItemQueue<ITask>();

        private Thread[] _workers;
        private readonly ILogger _logger;

        public InstantTaskProcessor(ILogger logger, int workerCount)
        {
            _logger = logger;
            // Only the slots are allocated here and Start creates the threads. With workerCount 0
            // no thread exists, so queued tasks never run.
            _workers = new Thread[workerCount];
        }

        public void Start()
        {
            for (int i = 0; i < _workers.Length; i++)
            {
                _workers[i] = new Thread(WorkerFunction);
                _workers[i].Name = string.Format("InstTask {0}", i);
                _workers[i].Start();
            }
            _logger.Info("Old pipeline {0} worker threads started", _workers.Length);
        }

        public void Stop(bool waitForWorkers, TimeSpan correctStopTimeout, TimeSpan interruptTimeout)
        {
            // Adds one stop marker per worker, because each worker exits after taking a single
            // marker; with fewer markers some workers would wait forever.
            foreach (var worker in _workers)
            {
                EnqueueTask(null);
            }
            if (waitForWorkers)
            {
                foreach (var worker in _workers)
                {
                    // Stops each worker in stages: wait correctStopTimeout for a normal exit, then
                    // interrupt it (this breaks Monitor.Wait and is caught in WorkerFunction),
                    // then abort if it is still alive after interruptTimeout.
                    if (!worker.Join(correctStopTimeout))
                    {
                        _logger.Warning("Worker Thread {0} join wait timeout {1}", worker.Name, correctStopTimeout);
                        worker.Interrupt();
                        if (!worker.Join(interruptTimeout))
                        {
                            _logger.Warning("Worker Thread {0} interrupt wait timeout {1}", worker.Name, interruptTimeout);
                            worker.Abort();
                        }
                    }
                    _logger.Info("Worker Thread {0} stopped", worker.Name);
                }
            }
        }

        private void WorkerFunction()
        {
            try
            {
                while (true)
                {
                    ITask currentTask;
                    // в этом блоке получаем ссылку на задачу и удаляем ее из очереди.
                    lock (_syncObjectQueue)
                    {
                        // Uses a loop rather than an if, because a woken worker may find that
                        // another worker has already taken the pulsed task, so the count is
                        // checked again.
                        while (Queue.Count == 0)
                        {
                            {
                                Monitor.Wait(_syncObjectQueue);
                            }

                        }

                        currentTask = Queue.Dequeue();
                    }
                    // Runs outside the lock. IsStopTask is checked before ToString because the
                    // stop marker is null.
                    _logger.Info("Processing Task {0} by thread {1}", IsStopTask(currentTask) ? "STOP TASK" : currentTask.ToString(), Thread.CurrentThread.Name);
                    // Обрываем цикл если обнаружен признак задачи останова
                    if (IsStopTask(currentTask))
                        break;
                    // выполняем задачу
                    TaskExecutionStatusEnum taskExecutionResult = DoTask(currentTask);

                    // После выполнения задачи вызываем callback, метод класса-обработчика задачи.
                    this.InvokeTaskExecutionDone(currentTask, taskExecutionResult);

                }
            }
            catch (ThreadInterruptedException ex)
            {
                // Reached when Stop interrupts a worker that is blocked in Monitor.Wait or inside
                // a task. The thread then ends, and a task it was running raises no completion
                // event.
                _logger.Info("Worker thread {0} interrupted while processing task", Thread.CurrentThread.Name);
            }
        }

        /// <summary>
        /// Both EnqueueTask and WorkerFunction use this test to tell the stop marker from real
        /// tasks.
        /// </summary>
        protected virtual bool IsStopTask(ITask task)
        {
            return task == null;
        }

        /// <summary>
        /// Turns any exception from Execute into FailedByException, so a failing task neither kills
        /// the worker nor skips the completion event.
        /// </summary>
        protected virtual TaskExecutionStatusEnum DoTask(ITask task)
        {
            try
            {
                return task.Execute();
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Exception while processing task: {0}", task), ex);
                return TaskExecutionStatusEnum.FailedByException;
            }
        }

        /// <summary>
        /// Stop markers skip the uniqueness check so several can be queued at once. Other tasks go
        /// through EnqueueUniq. A single Pulse matches the single item added.
        /// </summary>
        public void EnqueueTask(ITask task)
        {
            lock (_syncObjectQueue)
            {
                _logger.Info("Enqueue Task {0}", IsStopTask(task) ? "STOP TASK" : task.ToString());
                // если добавляется сигнал завершения, не выполняем проверку на уникальность
                if (IsStopTask(task))
                    Queue.Enqueue(task);
                else
                    Queue.EnqueueUniq(task);
                // Извещаем ожидающие потоки, что в очереди появилась новая задача.
                Monitor.Pulse(_syncObjectQueue);
            }
        }

        /// <summary>
        /// Copies the delegate first, so an unsubscribe on another thread between the null check
        /// and the call cannot leave it null.
        /// </summary>
        private void InvokeTaskExecutionDone(ITask task, TaskExecutionStatusEnum taskExecutionResult)
        {
            var copy = TaskExecutionDone;
            if (copy != null)
                copy(task, taskExecutionResult);
        }

        /// <summary>
        /// Removes a task that is still waiting, under the queue lock. A task that a worker has
        /// already dequeued keeps running.
        /// </summary>
        public void RemoveTask(ITask task)
        {
            lock (_syncObjectQueue)
            {
                int count1 = Queue.Count;
                Queue.Remove(task);
                int count2 = Queue.Count;
            }
        }

    }
}
