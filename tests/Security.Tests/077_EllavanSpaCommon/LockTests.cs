using System.Threading;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Common.Wrappers;
using Xunit;

namespace Security.Tests.SpaCommon
{
    public class LockTests
    {
        // One thread holds the lock through AutoLock; a second one gets in only after the first
        // has left.
        private static void AssertKeepsTwoThreadsApart(ILockPolicy policy)
        {
            var inside = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var entered = new ManualResetEventSlim();
            var holder = new Thread(() => { using (new AutoLock(policy)) { inside.Set(); release.Wait(); } });
            holder.Start();
            Assert.True(inside.Wait(5000));

            var other = new Thread(() => { using (new AutoLock(policy)) { entered.Set(); } });
            other.Start();
            Assert.False(entered.Wait(200));

            release.Set();
            Assert.True(entered.Wait(5000));
            holder.Join();
            other.Join();
        }

        [Fact]
        public void MonitorResourceLockKeepsTwoThreadsApart()
        {
            AssertKeepsTwoThreadsApart(new MonitorResourceLock());
        }

        [Fact]
        public void ReadWriteLockWrapperKeepsWritersApartButLetsReadersShare()
        {
            using (var rw = new ReadWriteLockWrapper(LockRecursionPolicy.NoRecursion))
            {
                // As an ILockPolicy it takes the write lock.
                AssertKeepsTwoThreadsApart(rw);

                rw.EnterReadLock();
                bool otherRead = false;
                var reader = new Thread(() => rw.ExecuteWithReadLock(() => otherRead = true));
                reader.Start();
                Assert.True(reader.Join(5000));
                Assert.True(otherRead);
                rw.ExitReadLock();
            }
        }

        [Fact]
        public void AutoLockUnlocksOnceEvenWhenDisposedTwice()
        {
            var policy = new MonitorResourceLock();
            var autoLock = new AutoLock(policy);
            autoLock.Dispose();
            autoLock.Dispose();

            // Had the second Dispose exited the monitor again, it would have thrown.
            var t = new Thread(() => { using (new AutoLock(policy)) { } });
            t.Start();
            Assert.True(t.Join(5000));
        }

        [Fact]
        public void WaitPolicyTimesOutUntilItsHandleIsSet()
        {
            using (var handle = new ManualResetEvent(false))
            {
                var policy = new WaitPolicy(handle);
                Assert.False(policy.Wait(50));
                handle.Set();
                Assert.True(policy.Wait(50));
            }
        }
    }
}
