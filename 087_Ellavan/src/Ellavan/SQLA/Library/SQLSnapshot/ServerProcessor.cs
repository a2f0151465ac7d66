/*
 * Runs one server's snapshot tasks as asynchronous delegate invocations, with at most a given
 * number running at once. Process polls every 100 ms. On each pass it collects finished
 * invocations, then takes new tasks from the task provider to fill free slots. Each task builds a
 * collector for its task kind. While collecting, each detail goes to every detail processor and
 * each error goes to the event writer. The first failure stops new tasks from starting and is
 * rethrown once pending work drains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.Logger;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLSnapshot.Common.SnapshotTask;
using Ellavan.SQLA.Library.SQLSnapshot.Interfaces;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

namespace Ellavan.SQLA.Library.SQLSnapshot
{
    public class ServerProcessor
    {
        #region Fields

        private readonly IServer _server;
        private readonly ISnapshotObjectCollectorFactory _collectorFactory;
        private readonly ISnapshotTaskProvider _taskProvider;
        private readonly IEnumerable<ISnapshotDetailProcessor> _processors;
        private readonly EventWriter _eventWriter;

        #endregion

        #region Constructors

        public ServerProcessor(IServer server, ISnapshotObjectCollectorFactory collectorFactory, ISnapshotTaskProvider taskProvider, IEnumerable<ISnapshotDetailProcessor> processors, EventWriter eventWriter)
        {
            _server = server;
            _collectorFactory = collectorFactory;
            _taskProvider = taskProvider;
            // Copied to a list once, so every detail walks the same processors without enumerating
            // the source again.
            _processors = processors.ToList();
            _eventWriter = eventWriter;
        }

        #endregion

        #region Methods

        public void Process(int maxThreads, CancellationToken cancellationToken)
        {
            Ellavan.Common.Logger.Client.Logger.TraceInformation(string.Format(@"[{0}] process started [{1} threads]", _server.Id, maxThreads));
            // Handles of invocations started but not yet harvested with EndInvoke; its count is
            // the number of busy slots.
            HashSet<IAsyncResult> pending = new HashSet<IAsyncResult>();

            Exception failure = null;

            Func<SnapshotTask, TaskOutcome> worker = ProcessTask;

            do
            {
                IAsyncResult[] completed = pending
                    .Where(x => x.IsCompleted)
                    .ToArray();

                foreach (IAsyncResult asyncResult in completed)
                {
                    TaskOutcome outcome = worker.EndInvoke(asyncResult);
                    pending.Remove(asyncResult);

                    // Only the first failure is kept; later exceptions from other tasks are
                    // dropped.
                    if (outcome.HasException() && failure == null)
                    {
                        failure = outcome.GetException();
                    }
                }

                // After a failure no new tasks start, but the loop keeps going so running
                // invocations can finish and be harvested.
                if (failure != null) continue;

                // For example, with maxThreads 4 and 3 pending, one new task may start; if
                // maxThreads is zero or less, none start.
                int freeSlots = maxThreads - pending.Count;

                for (int index = 0; index < freeSlots; index++)
                {
                    SnapshotTask task;
                    // A false result means the provider has no more tasks, so filling stops for
                    // this pass.
                    if (!_taskProvider.GetTask(out task)) break;

                    pending.Add(worker.BeginInvoke(task, null, null));
                }
            } while (pending.Count > 0 && !cancellationToken.WaitHandle.WaitOne(100));

            if (failure != null)
            {
                throw failure;
            }

            Ellavan.Common.Logger.Client.Logger.TraceInformation(@"[" + _server.Id + @"] process finished");
        }

        private TaskOutcome ProcessTask(SnapshotTask x)
        {
            ISnapshotObjectCollector collector = null;

            try
            {
                // Unknown task kinds throw here and are reported through the catch below as a
                // failed outcome.
                ISnapshotObjectCollector created = CreateCollector(x);

                collector = created;

                collector.CollectDetail += OnCollectDetail;
                collector.CollectError += OnCollectError;

                collector.Collect();

                return new TaskOutcome();
            }
            catch (OperationCanceledException)
            {
                // Cancellation counts as a normal finish, so it never sets the shared failure in
                // Process.
                return new TaskOutcome();
            }
            catch (Exception exception)
            {
                TaskOutcome outcome = new TaskOutcome();
                outcome.SetException(exception);

                return outcome;
            }
            finally
            {
                // The collector is null when CreateCollector threw, and then there are no handlers
                // to detach.
                if (collector != null)
                {
                    collector.CollectDetail -= OnCollectDetail;
                    collector.CollectError -= OnCollectError;
                }
            }
        }

        private void OnCollectDetail(object x, CollectDetailEventArgs y)
        {
            Common.Details.Detail detail = y.Detail;

            foreach (ISnapshotDetailProcessor processor in _processors)
            {
                // Every processor receives each detail, in list order.
                processor.ProcessDetail(detail);
            }
        }

        private void OnCollectError(object x, CollectErrorEventArgs y)
        {
            _eventWriter
                .WriteTargetErrorEvent(_server, y.Message, y.Error);
        }

        private ISnapshotObjectCollector CreateCollector(SnapshotTask x)
        {
            if (x is ServerSnapshotTask)
            {
                return _collectorFactory.CreateServerObjectCollector(x.Type);
            }

            if (x is DatabaseSnapshotTask databaseTask)
            {
                string databaseName = databaseTask.DatabaseName;

                return _collectorFactory.CreateDatabaseObjectCollector(x.Type, databaseName);
            }

            // Reached for any task that is neither a server task nor a database task.
            throw new InvalidOperationException(string.Format(@"Unknown snapsot task type [{0}]", x.GetType()));
        }

        #endregion

        /// <summary>
        /// Carries a task's result back through EndInvoke; a null exception means success.
        /// </summary>
        private sealed class TaskOutcome
        {
            private Exception _exception;

            public bool HasException()
            {
                return GetException() != null;
            }

            public Exception GetException()
            {
                return _exception;
            }

            public void SetException(Exception exception)
            {
                _exception = exception;
            }
        }
    }
}
