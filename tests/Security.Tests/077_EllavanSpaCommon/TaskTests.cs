using System;
using Ellavan.Spa.Common;
using Xunit;
using AggregateException = Ellavan.Spa.Common.AggregateException;
using CancellationTokenSource = Ellavan.Spa.Common.CancellationTokenSource;
using Task = Ellavan.Spa.Common.Task;
using TaskStatus = Ellavan.Spa.Common.TaskStatus;

namespace Security.Tests.SpaCommon
{
    public class TaskTests
    {
        [Fact]
        public void TaskRunsToCompletion()
        {
            bool ran = false;
            using (var task = new Task(() => ran = true))
            {
                Assert.Equal(TaskStatus.Created, task.Status);
                task.Execute();

                Assert.True(ran);
                Assert.Equal(TaskStatus.RanToCompletion, task.Status);
                Assert.True(task.Wait(TimeSpan.Zero));
            }
        }

        [Fact]
        public void TaskCancelledBeforeItStartsEndsCanceledWithoutRunning()
        {
            bool ran = false;
            using (var source = new CancellationTokenSource())
            {
                source.Cancel();
                var task = new Task(() => ran = true, source.Token);
                task.Execute();

                Assert.False(ran);
                Assert.True(task.IsCanceled);
                Assert.True(task.IsCompleted);
                task.Dispose();
            }
        }

        [Fact]
        public void TaskCancelledWhileRunningEndsCanceledAndRethrows()
        {
            using (var source = new CancellationTokenSource())
            {
                var token = source.Token;
                var task = new Task(() => { source.Cancel(); token.ThrowIfCancellationRequested(); }, token);

                Assert.ThrowsAny<OperationCanceledException>(() => task.Execute());
                Assert.Equal(TaskStatus.Canceled, task.Status);
                task.Dispose();
            }
        }

        [Fact]
        public void FailingTaskEndsFaultedAndItsErrorIsAggregated()
        {
            var failure = new InvalidOperationException("broken");
            var ok = new Task(() => { });
            var bad = new Task(() => { throw failure; });

            var aggregate = Assert.Throws<AggregateException>(
                () => Execute.AllThrowingAggregatedException(bad.Execute, ok.Execute));

            Assert.Equal(TaskStatus.Faulted, bad.Status);
            Assert.True(bad.IsFaulted);
            Assert.Equal(TaskStatus.RanToCompletion, ok.Status);
            Assert.Same(failure, Assert.Single(aggregate.InnerExceptions));
            Assert.StartsWith("AggregateException was raised in WCF service", aggregate.Message);
            Assert.Contains(" ---> [0] broken", aggregate.Message);
        }

        [Fact]
        public void UnfinishedTaskCannotBeDisposed()
        {
            var task = new Task(() => { });
            Assert.Throws<InvalidOperationException>(() => task.Dispose());
        }
    }
}
