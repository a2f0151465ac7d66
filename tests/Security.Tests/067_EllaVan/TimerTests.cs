using System;
using System.Threading;
using EllaVan.CommonHelper;
using Xunit;

namespace Security.Tests.CommonHelper
{
    /// <summary>Timer callbacks run on the thread pool; these tests run alone so that busy tests can't starve them.</summary>
    [CollectionDefinition("Timers", DisableParallelization = true)]
    public class TimersCollection
    {
    }

    [Collection("Timers")]
    public class TimerTests
    {
        private sealed class Signal : IWatchdogSignal
        {
            public readonly ManualResetEventSlim Alive = new ManualResetEventSlim();

            public void SignalAlive() => Alive.Set();
        }

        [Fact]
        public void WatchdogSignalsAliveWhenStarted()
        {
            var signal = new Signal();
            using (new InterProcessWatchdog(signal))
            {
                Assert.True(signal.Alive.Wait(5000));
            }
        }

        [Fact]
        public void TimeoutCallsBackEachPeriodUntilStopped()
        {
            int calls = 0;
            using (var timeout = new OperationResponseTimeout(() => Interlocked.Increment(ref calls)) { TimeoutPeriod = TimeSpan.FromMilliseconds(20) })
            {
                timeout.Start();
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref calls) >= 2, 5000));
                timeout.Stop();
                Thread.Sleep(50);
                int stoppedAt = Volatile.Read(ref calls);
                Thread.Sleep(200);
                Assert.Equal(stoppedAt, Volatile.Read(ref calls));
            }
        }
    }
}
