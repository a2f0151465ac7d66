/*
 * Counts occurrences up to a limit: ++ increments the same instance in place, and IsFilled becomes
 * true once the count reaches maxCount, which is immediately when maxCount is 0.
 */
using System;

namespace FSCRLib
{
    internal class ExceptionCounter<T> where T : Exception
    {
        uint maxCount;

        uint currentCount;
        uint Count { get { return currentCount; } }
        public bool IsFilled { get { return currentCount >= maxCount; } }

        public ExceptionCounter(uint maxCount)
        {
            this.maxCount = maxCount;
        }


        public static ExceptionCounter<T> operator ++(ExceptionCounter<T> counter)
        {
            counter.currentCount++;
            return counter;
        }
    }
}
