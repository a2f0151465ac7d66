using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.UAVR.Common;
using TaskLib;
using UAVR.Tasks.Common;
using Xunit;

namespace Security.Tests.TaskProcessing
{
    public class TaskProcessorTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// A task of the given id that runs the given body.
        /// </summary>
        private sealed class TestTask : BaseTask
        {
            private readonly Func<TaskExecutionStatusEnum> body;

            public TestTask(string id, Func<TaskExecutionStatusEnum> body) : base(id, TaskType.Undefined)
            {
                this.body = body;
            }

            public override TaskExecutionStatusEnum Execute() => body();
        }

        [Fact]
        public void WorkersRunTasksSideBySideAndReportEachStatus()
        {
            var processor = new InstantTaskProcessor(TraceService.CommonLogger, 3);
            var done = new ConcurrentDictionary<string, TaskExecutionStatusEnum>();
            var threads = new ConcurrentBag<string>();
            var allDone = new CountdownEvent(6);
            var together = new CountdownEvent(3);
            processor.TaskExecutionDone += (task, status) => { done[((BaseTask)task).TaskID] = status; allDone.Signal(); };
            Func<TaskExecutionStatusEnum> meet = () =>
            {
                threads.Add(Thread.CurrentThread.Name);
                together.Signal();
                return together.Wait(Wait) ? TaskExecutionStatusEnum.Success : TaskExecutionStatusEnum.Failed;
            };

            processor.EnqueueTask(new TestTask("a", () => TaskExecutionStatusEnum.Success));
            processor.EnqueueTask(new TestTask("b", meet));
            processor.EnqueueTask(new TestTask("c", meet));
            processor.EnqueueTask(new TestTask("d", () => TaskExecutionStatusEnum.RetryNeeded));
            processor.EnqueueTask(new TestTask("e", () => throw new InvalidOperationException()));
            processor.EnqueueTask(new TestTask("f", meet));
            processor.EnqueueTask(new TestTask("a", () => TaskExecutionStatusEnum.Failed));
            processor.Start();

            Assert.True(allDone.Wait(Wait));
            processor.Stop(true, Wait, Wait);
            Assert.Equal(TaskExecutionStatusEnum.Failed, done["a"]);
            Assert.Equal(TaskExecutionStatusEnum.Success, done["b"]);
            Assert.Equal(TaskExecutionStatusEnum.Success, done["c"]);
            Assert.Equal(TaskExecutionStatusEnum.Success, done["f"]);
            Assert.Equal(TaskExecutionStatusEnum.RetryNeeded, done["d"]);
            Assert.Equal(TaskExecutionStatusEnum.FailedByException, done["e"]);
            Assert.Equal(3, threads.Distinct().Count());
        }

        [Fact]
        public void StopWaitsForTheRunningTask()
        {
            var processor = new InstantTaskProcessor(TraceService.CommonLogger, 1);
            var started = new ManualResetEventSlim();
            var finished = new List<string>();
            processor.TaskExecutionDone += (task, status) => finished.Add(((BaseTask)task).TaskID);
            processor.Start();

            processor.EnqueueTask(new TestTask("slow", () => { started.Set(); Thread.Sleep(300); return TaskExecutionStatusEnum.Success; }));
            Assert.True(started.Wait(Wait));
            processor.Stop(true, Wait, Wait);

            Assert.Equal(new[] { "slow" }, finished);
        }

        [Fact]
        public void ARetryNeededTaskRunsAgainFromTheDeferredQueue()
        {
            var processor = new CompositeProcessor(TraceService.CommonLogger, 1, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200));
            var runs = new List<DateTime>();
            var second = new ManualResetEventSlim();
            processor.Start();

            processor.EnqueueTask(new TestTask("retry", () =>
            {
                runs.Add(DateTime.Now);
                if (runs.Count == 1)
                    return TaskExecutionStatusEnum.RetryNeeded;
                second.Set();
                return TaskExecutionStatusEnum.Success;
            }));

            Assert.True(second.Wait(Wait));
            processor.Stop(true, Wait, Wait);
            Assert.Equal(2, runs.Count);
            Assert.True(runs[1] - runs[0] > TimeSpan.FromMilliseconds(200));
        }
    }
}
