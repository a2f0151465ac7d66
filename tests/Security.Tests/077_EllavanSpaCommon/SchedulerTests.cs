using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Spa.Common;
using Xunit;
using Task = Ellavan.Spa.Common.Task;
using TaskStatus = Ellavan.Spa.Common.TaskStatus;

namespace Security.Tests.SpaCommon
{
    [Collection("Timers")]
    public class SchedulerTests
    {
        [Fact]
        public void SingleThreadTaskSchedulerRunsQueuedWorkInOrderOnTheCallersThread()
        {
            var order = new List<int>();
            int caller = Thread.CurrentThread.ManagedThreadId;
            using (var scheduler = new SingleThreadTaskScheduler())
            {
                for (int i = 0; i < 3; i++)
                {
                    int n = i;
                    scheduler.SafeExecute(new Task(() => { Assert.Equal(caller, Thread.CurrentThread.ManagedThreadId); order.Add(n); }));
                }
            }

            Assert.Equal(new[] { 0, 1, 2 }, order);
        }

        [Fact]
        public void ThreadPoolTaskSchedulerRunsQueuedWorkOnPoolThreads()
        {
            var done = new CountdownEvent(3);
            int caller = Thread.CurrentThread.ManagedThreadId;
            var tasks = Enumerable.Range(0, 3).Select(i => new Task(() =>
            {
                Assert.True(Thread.CurrentThread.IsThreadPoolThread);
                done.Signal();
            })).ToList();

            using (var scheduler = new ThreadPoolTaskScheduler())
            {
                tasks.ForEach(t => scheduler.Execute(t, false));
                Assert.True(done.Wait(5000));
                Assert.All(tasks, t => Assert.True(t.Wait(TimeSpan.FromSeconds(5))));
            }

            Assert.All(tasks, t => Assert.Equal(TaskStatus.RanToCompletion, t.Status));
        }

        [Fact]
        public void TimerTaskSchedulerFiresAfterItsStartTimeEachTimeItIsArmed()
        {
            var fired = new List<DateTime>();
            var signal = new AutoResetEvent(false);
            var tasks = new List<Task>();
            using (var scheduler = new TimerTaskScheduler(TimeSpan.FromMilliseconds(100)))
            {
                // Periodic work re-arms the scheduler after each run, as the services do.
                for (int round = 0; round < 2; round++)
                {
                    var armed = DateTime.UtcNow;
                    tasks.Add(new Task(() => { lock (fired) fired.Add(DateTime.UtcNow); signal.Set(); }));
                    scheduler.SafeExecute(tasks.Last());
                    Assert.False(scheduler.IsEmpty);
                    Assert.True(signal.WaitOne(5000));
                    Assert.True(fired.Last() - armed >= TimeSpan.FromMilliseconds(90));
                }

                SpinWait.SpinUntil(() => scheduler.IsEmpty && tasks.All(t => t.IsCompleted), 5000);
                Assert.True(scheduler.IsEmpty);
            }

            Assert.Equal(2, fired.Count);
        }

        [Fact]
        public void TimerTaskSchedulerStopsPendingWorkWhenTerminatedOrExtracted()
        {
            bool ran = false;
            using (var scheduler = new TimerTaskScheduler(TimeSpan.FromMilliseconds(300)))
            {
                var terminated = new Task(() => ran = true);
                scheduler.Execute(terminated, false);
                scheduler.Terminate(terminated);

                var extracted = new Task(() => ran = true);
                scheduler.Execute(extracted, false);
                var pending = scheduler.ExtractScheduledTasks().ToList();

                Assert.Same(extracted, Assert.Single(pending).Get());
                Assert.True(scheduler.IsEmpty);
                Thread.Sleep(500);
            }

            Assert.False(ran);
        }
    }
}
