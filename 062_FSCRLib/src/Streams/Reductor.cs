/*
 * Passes every item through unchanged while throttling callers to about limit items per second.
 * Every 2 × limit items, the core compares the time that many items should take (count / limit
 * seconds) with the time that actually passed, and blocks the calling thread for the difference.
 * The lock makes concurrent callers share one count and wait together.
 */
namespace FSCRLib.Streams
{
    using System;
    using System.Threading;

    using FSCRLib.Streams.Util.Filters;

    class Reductor<T> : SimpleFilter<T>
    {
        private readonly int limit;

        public Reductor(int limit)
        {
            this.limit = limit;
        }

        #region SimpleFilter<T> Members
        protected override IFilterCore CreateFilterCore()
        {
            return new Core(this.limit);
        }
        #endregion

        sealed class Core : IFilterCore
        {
            private readonly int limit;
            private int goneCount;
            private DateTime goneStart = DateTime.MinValue;
            private TimeSpan lastLag = TimeSpan.Zero;
            private readonly object mylock = new object();

            public Core(int limit)
            {
                this.limit = limit;
            }

            #region SimpleFilter<T>.IFilterCore Members
            public bool Filter(T item)
            {
                lock (mylock)
                {
                    this.Reduce();
                }
                    
                return true;
            }
            #endregion

            /// <summary>
            /// With limit 10, after 20 items in 0.5 s the lag is 20 / 10 − 0.5 = 1.5 s. The first
            /// window starts at DateTime.MinValue, so its lag is negative and it never sleeps.
            /// </summary>
            private void Reduce()
            {
                ++goneCount;

                if (goneCount < (2 * limit))
                {
                    return;
                }

                TimeSpan passed = (DateTime.UtcNow - goneStart).Duration();
                lastLag = TimeSpan.FromSeconds(((double)goneCount / (double)limit) - passed.TotalSeconds);
                
                if (lastLag > TimeSpan.Zero)
                {
                    // Joining the current thread with a timeout simply blocks it for that long.
                    Thread.CurrentThread.Join(lastLag);
                }

                goneCount = 0;
                goneStart = DateTime.UtcNow;
            }
        }
    }
}
