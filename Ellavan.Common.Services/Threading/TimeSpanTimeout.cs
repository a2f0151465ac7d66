using System;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    /// <summary>
    /// Time-outs as TimeSpan values for the waits that take one.
    /// </summary>
    public static class TimeSpanTimeout
    {
        /// <summary>Waits without a time limit.</summary>
        public static readonly TimeSpan InfiniteTimeSpan = TimeSpan.FromMilliseconds(Timeout.Infinite);
    }
}
